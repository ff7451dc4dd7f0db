/*
 * Runs the signer's entry point on a temporary app directory and checks the files it writes, then
 * tests argument parsing and AbsolutePath on their own. Each SignerTests instance builds its own
 * root with a two-file app tree and two PKCS#12 files from openssl, one with the private key and
 * one without, and deletes that root in Dispose. Sign captures console output so tests can check
 * the messages printed before Main returns 0 or 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using ProgrammableAppSigner;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The signer's Main on app directories and certificates made here with openssl, in the older
    /// PKCS#12 encryption that Mono reads.
    /// </summary>
    public class SignerTests : IDisposable
    {
        /// <summary>
        /// Given in dashed lower case; the signer is expected to write it with colons in upper
        /// case.
        /// </summary>
        private const string Mac = "01-23-45-67-89-ab";
        /// <summary>
        /// A new GUID for each instance gives each test its own directory.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "SignerTests" + Guid.NewGuid().ToString("N"));
        private readonly string _app;
        private readonly string _p12;
        private readonly string _p12WithoutKey;

        /// <summary>
        /// The app holds a file at the top and one in a subdirectory, so the file list must use
        /// relative names with forward slashes.
        /// </summary>
        public SignerTests()
        {
            _app = Path.Combine(_root, "app");
            Directory.CreateDirectory(Path.Combine(_app, "sub"));
            File.WriteAllText(Path.Combine(_app, "a.txt"), "hello\n");
            File.WriteAllText(Path.Combine(_app, "sub", "b.txt"), "world\n");
            _p12 = Path.Combine(_root, "sdk.p12");
            _p12WithoutKey = Path.Combine(_root, "nokey.p12");
            // A short-lived self-signed certificate and an unencrypted key are written into the
            // root, since openssl runs there.
            OpenSsl("req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 2 -subj /CN=Test");
            const string pkcs12 = "pkcs12 -export -in cert.pem -passout pass:secret -certpbe PBE-SHA1-3DES -macalg sha1 ";
            OpenSsl(pkcs12 + "-inkey key.pem -keypbe PBE-SHA1-3DES -out sdk.p12");
            // This file carries only the certificate, for the test that needs a certificate
            // without a private key.
            OpenSsl(pkcs12 + "-nokeys -out nokey.p12");
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private void OpenSsl(string arguments)
        {
            var process = Process.Start(new ProcessStartInfo("openssl", arguments)
            {
                WorkingDirectory = _root,
                UseShellExecute = false,
                RedirectStandardError = true
            });
            // Reading stderr to the end before waiting keeps a full pipe from blocking openssl;
            // any nonzero exit fails the test.
            process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }

        /// <summary>
        /// Main prints to Console.Out, so output is captured in a StringWriter and the console
        /// restored in finally even if Main throws.
        /// </summary>
        private static int Sign(out string output, params string[] args)
        {
            var console = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                return MainClass.Main(args);
            }
            finally
            {
                Console.SetOut(console);
                output = writer.ToString();
            }
        }

        /// <summary>
        /// Uppercase hex with no separators, the form the test expects in appfiles.xml.
        /// </summary>
        private static string Sha256(string file)
        {
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(file))).Replace("-", "");
        }

        [Fact]
        public void SignsTheAppDirectoryAndZipsIt()
        {
            // Generated files of an earlier run at the root are left out of the list.
            File.WriteAllText(Path.Combine(_app, "sdk.crt"), "old");
            string output;
            Assert.Equal(0, Sign(out output, _app, _p12, "secret", Mac));

            XNamespace ns = "http://www.ise.de";
            var xml = XDocument.Load(Path.Combine(_app, "appfiles.xml"));
            // The dashed input comes back as 01:23:45:67:89:AB.
            Assert.Equal("01:23:45:67:89:AB", xml.Root.Element(ns + "Mac").Value);
            var files = xml.Root.Elements(ns + "File").ToDictionary(f => f.Element(ns + "Name").Value, f => f.Element(ns + "Sha256").Value);
            // Only the two app files are listed; the leftover sdk.crt is not.
            Assert.Equal(new[] { "a.txt", "sub/b.txt" }, files.Keys.OrderBy(k => k));
            Assert.Equal(Sha256(Path.Combine(_app, "sub", "b.txt")), files["sub/b.txt"]);

            var pem = File.ReadAllText(Path.Combine(_app, "sdk.crt"));
            Assert.StartsWith("-----BEGIN CERTIFICATE-----\n", pem);
            // Drops the BEGIN and END lines and joins the base64 body into the DER certificate.
            var der = Convert.FromBase64String(string.Concat(pem.Split('\n').Where(l => !l.StartsWith("-----"))));
            var publicKey = (RSACryptoServiceProvider) new X509Certificate2(der).PublicKey.Key;
            // The signature over appfiles.xml must verify with SHA-256 against the written
            // certificate's key, tying the two together.
            Assert.True(publicKey.VerifyData(File.ReadAllBytes(Path.Combine(_app, "appfiles.xml")), "SHA256",
                File.ReadAllBytes(Path.Combine(_app, "appfiles.xml.SHA256.sig"))));

            using (var zip = ZipFile.OpenRead(Path.Combine(_app, "app.zip")))
            {
                // The archive holds the app files plus the three generated files; ordinal sorting
                // puts sdk.crt before sub/b.txt.
                Assert.Equal(new[] { "a.txt", "appfiles.xml", "appfiles.xml.SHA256.sig", "sdk.crt", "sub/b.txt" },
                    zip.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal));
            }
        }

        [Fact]
        public void TheFifthArgumentNamesTheArchiveAndAnOldOneIsReplaced()
        {
            var archive = Path.Combine(_root, "release");
            File.WriteAllText(archive + ".zip", "old archive");
            string output;
            // A fifth argument without an extension gets .zip added, and the old file of that name
            // is overwritten with a real archive.
            Assert.Equal(0, Sign(out output, _app, _p12, "secret", Mac, archive));
            using (var zip = ZipFile.OpenRead(archive + ".zip"))
                Assert.Contains(zip.Entries, e => e.FullName == "sub/b.txt");
            // With an archive named, nothing is written at the default location.
            Assert.False(File.Exists(Path.Combine(_app, "app.zip")));
        }

        [Fact]
        public void BadArgumentsAreRefusedWithOne()
        {
            string output;
            // Three arguments are too few: usage is printed and Main returns 1.
            Assert.Equal(1, Sign(out output, _app, _p12, "secret"));
            Assert.Contains("Usage:", output);
            Assert.Contains("at least four arguments", output);

            // Five groups are not a MAC address.
            Assert.Equal(1, Sign(out output, _app, _p12, "secret", "01:23:45:67:89"));
            Assert.Contains("does not look like a MAC address", output);

            var inApp = Path.Combine(_app, "sdk.p12");
            File.Copy(_p12, inApp);
            // A certificate file inside the app directory is refused before any signing.
            Assert.Equal(1, Sign(out output, _app, inApp, "secret", Mac));
            Assert.Contains("Please do not put your private key certificate (sdk.p12)", output);
        }

        [Fact]
        public void BadNamesAndEmptyFoldersAreAllListedBeforeAborting()
        {
            // One empty folder, a file name with a non-ASCII letter and a folder name with one;
            // every problem must appear in the output.
            Directory.CreateDirectory(Path.Combine(_app, "empty"));
            File.WriteAllText(Path.Combine(_app, "sub", "n\u00e4me.txt"), "");
            Directory.CreateDirectory(Path.Combine(_app, "f\u00f6lder"));
            string output;
            Assert.Equal(1, Sign(out output, _app, _p12, "secret", Mac));
            Assert.Contains("empty directory '" + Path.Combine(_app, "empty") + "'", output);
            Assert.Contains("invalid filename '" + Path.Combine(_app, "sub", "n\u00e4me.txt") + "'", output);
            Assert.Contains("invalid filename '" + Path.Combine(_app, "f\u00f6lder") + "'", output);
            Assert.Contains("Execution aborted", output);
            // Aborting after listing the problems leaves no appfiles.xml behind.
            Assert.False(File.Exists(Path.Combine(_app, "appfiles.xml")));
        }

        [Fact]
        public void AWrongPasswordOrACertificateWithoutKeyIsRefused()
        {
            string output;
            // A wrong password fails before any signature is written.
            Assert.Equal(1, Sign(out output, _app, _p12, "wrong", Mac));
            Assert.False(File.Exists(Path.Combine(_app, "appfiles.xml.SHA256.sig")));
            // A certificate without a key is refused with its own message and no archive is made.
            Assert.Equal(1, Sign(out output, _app, _p12WithoutKey, "secret", Mac));
            Assert.Contains("needs a private key", output);
            Assert.False(File.Exists(Path.Combine(_app, "app.zip")));
        }
    }

    public class CommandLineArgumentsTests
    {
        /// <summary>
        /// A fixed rooted working directory makes the resolved paths predictable; FromString
        /// returns a nullable value, hence .Value.
        /// </summary>
        private static readonly AbsolutePath WorkingDirectory = AbsolutePath.FromString("/work/dir").Value;

        private static CommandLineArguments Parse(params string[] args)
        {
            return CommandLineArguments.Parse(args, WorkingDirectory);
        }

        [Fact]
        public void MacAddressesAreNormalisedOrRefused()
        {
            // Dashes and colons are both accepted, and hex digits come back in upper case.
            Assert.Equal("01:23:45:67:89:AB", Parse("app", "sdk.p12", "pw", "01-23-45-67-89-ab").Mac);
            Assert.Equal("01:23:45:67:89:AB", Parse("app", "sdk.p12", "pw", "01:23:45:67:89:Ab").Mac);
            // Refused: no separators, five groups, seven groups and a non-hex digit.
            foreach (var mac in new[] { "0123456789ab", "01:23:45:67:89", "01:23:45:67:89:ab:cd", "01:23:45:67:89:ag" })
                Assert.Throws<InvalidCommandLineException>(() => Parse("app", "sdk.p12", "pw", mac));
        }

        [Fact]
        public void PathsAreResolvedAgainstTheWorkingDirectory()
        {
            // The relative app path is joined to the working directory, the rooted certificate
            // path is kept, and by default the archive is app.zip inside the app directory.
            var arguments = Parse("app", "/certs/sdk.p12", "pw", "01:23:45:67:89:ab");
            Assert.Equal("/work/dir/app", arguments.ApplicationInputDirectory.Value);
            Assert.Equal("/certs/sdk.p12", arguments.PrivateKeyCertificatePath.Value);
            Assert.Equal("pw", arguments.PrivateKeyCertificatePassword);
            Assert.Equal("/work/dir/app/app.zip", arguments.ZipName.Value);
            // Fewer than four arguments throw instead of returning partial arguments.
            Assert.Throws<InvalidCommandLineException>(() => Parse("app"));
        }

        [Fact]
        public void TheArchiveNameGetsZipAddedWhenMissing()
        {
            // .zip is added unless the name already ends in it, in any case: .ZIP is kept but .tar
            // becomes .tar.zip.
            Assert.Equal("/work/dir/release.zip", Parse("app", "sdk.p12", "pw", "01:23:45:67:89:ab", "release").ZipName.Value);
            Assert.Equal("/out/app.ZIP", Parse("app", "sdk.p12", "pw", "01:23:45:67:89:ab", "/out/app.ZIP").ZipName.Value);
            Assert.Equal("/out/app.tar.zip", Parse("app", "sdk.p12", "pw", "01:23:45:67:89:ab", "/out/app.tar").ZipName.Value);
        }

        [Fact]
        public void ACertificateDirectlyInTheAppDirectoryIsRefused()
        {
            // The certificate path resolves to /work/dir/app/sdk.p12, directly in the app
            // directory, and is refused whether the app is given as a relative or an absolute
            // path.
            Assert.Throws<InvalidCommandLineException>(() => Parse("app", "app/sdk.p12", "pw", "01:23:45:67:89:ab"));
            Assert.Throws<InvalidCommandLineException>(() => Parse("/work/dir/app", "app/sdk.p12", "pw", "01:23:45:67:89:ab"));
        }
    }

    public class AbsolutePathTests
    {
        [Fact]
        public void OnlyRootedStringsBecomeAbsolutePaths()
        {
            // A relative string gives null; a rooted one gives a value whose own Value is the
            // text.
            Assert.Null(AbsolutePath.FromString("relative/dir"));
            Assert.Equal("/abs/dir", AbsolutePath.FromString("/abs/dir").Value.Value);
        }

        [Fact]
        public void RelativePathsAreCombinedWithTheBaseAndRootedOnesKept()
        {
            var root = AbsolutePath.FromString("/base").Value;
            // A rooted second path replaces the base instead of being joined to it.
            Assert.Equal("/base/a/b", AbsolutePath.FromRelativePath("a/b", root).Value);
            Assert.Equal("/other", AbsolutePath.FromRelativePath("/other", root).Value);
            Assert.Equal("/base/c", root.Combine("c").Value);
            Assert.Equal("/other", root.Combine("/other").Value);
        }

        [Fact]
        public void AppendingGoesToTheLastComponentWithoutTrailingSeparators()
        {
            // A trailing separator is dropped first, so "/out/" and "/out" both become "/out.zip".
            Assert.Equal("/out.zip", AbsolutePath.FromString("/out/").Value.AppendToLastComponent(".zip").Value);
            Assert.Equal("/out.zip", AbsolutePath.FromString("/out").Value.AppendToLastComponent(".zip").Value);
        }

        [Fact]
        public void PathsAreEqualByOrdinalText()
        {
            Assert.Equal(AbsolutePath.FromString("/a"), AbsolutePath.FromString("/a"));
            // Comparison is ordinal, so paths differing only in case are not equal.
            Assert.NotEqual(AbsolutePath.FromString("/a"), AbsolutePath.FromString("/A"));
            // A default instance, with no text, hashes to 0.
            Assert.Equal(0, default(AbsolutePath).GetHashCode());
        }
    }
}
