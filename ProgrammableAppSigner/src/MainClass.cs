/*
 * Builds a signed application archive from a directory. Main parses the arguments, then
 * ProcessDirectory recursively lists each file with its SHA-256 hash and records bad names and
 * empty directories as InvalidAppfile entries, which abort the run. The list and the MAC are
 * serialised to appfiles.xml, which SignXmlDataSha256 signs with the .p12 private key while also
 * writing the certificate as sdk.crt. All three files go into the application directory, so the
 * final zip of that directory contains them. Main returns 1 on each reported failure and 0 on
 * success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace ProgrammableAppSigner
{
    public class MainClass
    {
        public static int Main(string[] args)
        {
            CommandLineArguments arguments;
            try
            {
                arguments = CommandLineArguments.Parse(args, AbsolutePath.CurrentWorkingDirectory());
            }
            catch (InvalidCommandLineException e)
            {
                Console.WriteLine(CommandLineArguments.Help);
                Console.WriteLine();
                Console.WriteLine(e.Message);
                return 1;
            }

            try
            {
                AbsolutePath directoryWithApp = arguments.ApplicationInputDirectory;

                // File.Move further down fails when its target exists, so an earlier archive is
                // removed first.
                if (File.Exists(arguments.ZipName.Value))
                {
                    File.Delete(arguments.ZipName.Value);
                }

                // The XML is buffered in memory, so the same bytes are both written to
                // appfiles.xml and signed.
                var ms = new MemoryStream();
                var xmlwriter = new StreamWriter(ms, Encoding.UTF8);

                try // to process directory
                {
                    List<AppFile> appFileList = ProcessDirectory(arguments.ApplicationInputDirectory, "");
                    var invalidFileList = (from file in appFileList where file is InvalidAppfile select file).ToList();
                    foreach (var invalidFile in invalidFileList)
                    {
                        // Placeholder {1} names the kind of problem and {0} the path; an entry
                        // counts as an invalid filename when isNonAsciiFileName is set, and
                        // otherwise as an empty directory.
                        Console.WriteLine("Error, found {1} '{0}'.", invalidFile.Name, (((InvalidAppfile)invalidFile).isNonAsciiFileName ? "invalid filename" : "empty directory"));
                    }

                    if (invalidFileList.Any())
                    {
                        Console.WriteLine("Execution aborted");
                        return 1;
                    }


                    var pa = new ProgrammableApplication
                    {
                        AppFiles = appFileList,
                        Mac = arguments.Mac
                    };

                    var xmlSerializer = new XmlSerializer(typeof (ProgrammableApplication));
                    xmlSerializer.Serialize(xmlwriter, pa);


                    // save file
                    ms.Position = 0;
                    using (var fs = File.Open(directoryWithApp.Combine("appfiles.xml").Value, FileMode.Create,
                        FileAccess.Write, FileShare.Write))
                    {
                        ms.WriteTo(fs);
                    }

                    // MemoryStream.WriteTo writes the whole buffer regardless of position, while
                    // SignData reads from the current position, so the stream is rewound before
                    // signing.
                    ms.Position = 0;
                    var signature = SignXmlDataSha256(ms, arguments.PrivateKeyCertificatePath, arguments.PrivateKeyCertificatePassword,
                        directoryWithApp.Combine("sdk.crt"));

                    File.WriteAllBytes(directoryWithApp.Combine("appfiles.xml.SHA256.sig").Value, signature);
                }

                // error processing!
                catch (Exception e)
                {
                    // A failure while listing, hashing, serialising or signing, such as a
                    // certificate without a private key, ends the run with exit code 1.
                    Console.WriteLine(e.Message);
                    return 1;
                }

                // zipping
                var tempZipName = Path.GetTempFileName();
                // GetTempFileName creates an empty file, and CreateFromDirectory refuses an
                // existing destination, so the file is deleted and only its unique name is kept.
                File.Delete(tempZipName);
                try
                {
                    // The temporary path lies outside the directory being archived, and entry
                    // names are relative to that directory because the base directory itself is
                    // not included.
                    ZipFile.CreateFromDirectory(directoryWithApp.Value, tempZipName, CompressionLevel.Fastest, false, new LinuxCompatiblePathEncoder());
                    File.Move(tempZipName, arguments.ZipName.Value);
                    Console.WriteLine("{0} generated", arguments.ZipName.Value);
                }
                catch (Exception)
                {
                    File.Delete(tempZipName);
                    // An IOException rethrown here reaches the outer handler and yields exit code
                    // 1; other exception types leave Main.
                    throw;
                }
            }
            catch (IOException ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Recursively lists a directory as AppFile entries, files before subdirectories.
        /// relativePath accumulates subdirectory names, for example "" then lib then lib\sub with
        /// the Windows separator.
        /// </summary>
        private static List<AppFile> ProcessDirectory(AbsolutePath sourceDirectory, string relativePath)
        {
            // MUST: do not allow any other file name characters than ASCII space - tilde of POSIX-specified
            // Portable Filename Character Set (PFCS) == ( !"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[w]^_`abcdefghijklmnopqrstuvwxyz{|}~)
            // http://pubs.opengroup.org/onlinepubs/9699919799/basedefs/V1_chap03.html#tag_03_276
            var PFCS = new Regex("^[\0 -~]+$");

            var appFiles = new List<AppFile>();

            var files = Directory.GetFiles(sourceDirectory.Value);
            var subdirs = Directory.GetDirectories(sourceDirectory.Value);

            // A directory with neither files nor subdirectories is reported by its full path as an
            // empty directory.
            if (files.Length == 0 && subdirs.Length == 0)
            {
                appFiles.Add(new InvalidAppfile { isEmptyDirectory = true, isNonAsciiFileName = false, Name = sourceDirectory.ToString() });
            }

            foreach (string file in files)
            {
                // Only the last path component is checked; it must consist of NUL or characters
                // from space to tilde, so a file named ä.txt is reported instead of hashed.
                if (!PFCS.IsMatch(Path.GetFileName(file)))
                {
                    appFiles.Add(new InvalidAppfile { isEmptyDirectory = false, isNonAsciiFileName = true, Name = file });
                    continue;
                }

                // Paths returned for an absolute directory are rooted, so FromString yields a
                // value here.
                appFiles.AddRange(ProcessFile(AbsolutePath.FromString(file).Value, relativePath));
            }

            foreach (string subdir in subdirs)
            {
                // A rejected subdirectory is not descended into, so its contents are neither
                // hashed nor checked.
                if (!PFCS.IsMatch(Path.GetFileName(subdir)))
                {
                    appFiles.Add(new InvalidAppfile { isEmptyDirectory = false, isNonAsciiFileName = true, Name = subdir });
                    continue;
                }

                appFiles.AddRange(ProcessDirectory(AbsolutePath.FromString(subdir).Value, Path.Combine(relativePath, Path.GetFileName(subdir))));
            }

            return appFiles;
        }

        private static IEnumerable<AppFile> ProcessFile(AbsolutePath absolutePath, string relativePath)
        {
            string filename = Path.GetFileName(absolutePath.Value);
            // Generated files are skipped only at the top level, so the manifest never lists
            // itself, its signature or sdk.crt, while files with the same names in subdirectories
            // are kept.
            if (relativePath == "")
            {
                switch (filename)
                {
                    case "appfiles.xml":
                    case "appfiles.xml.SHA256.sig":
                    case "sdk.crt":
                        return new List<AppFile>();
                }
            }

            // Entry names use forward slashes, so lib\a.dll becomes lib/a.dll, while top-level
            // files keep their bare name.
            Console.WriteLine("Processed file '{0}'.", absolutePath);
            /* replace the file path '\' to '/' in appfiles.xml as the file structure onto LXLE(linux) is '/' */
            var appFile = new AppFile { Name = relativePath == "" ? filename : Path.Combine(relativePath, filename).Replace('\\', '/'), Sha256 = GetChecksum(absolutePath) };
            return new List<AppFile> { appFile };
        }

        /// <summary>
        /// Returns the SHA-256 of the file content as 64 uppercase hexadecimal digits, because
        /// BitConverter output such as 0A-1B has its dashes removed.
        /// </summary>
        private static string GetChecksum(AbsolutePath file)
        {
            using (var fs = File.OpenRead(file.Value))
            {
                var sha = new SHA256Managed();
                byte[] checkSum = sha.ComputeHash(fs);
                return BitConverter.ToString(checkSum).Replace("-", String.Empty);
            }
        }

        private static byte[] SignXmlDataSha256(MemoryStream data, AbsolutePath p12Cert, string p12Password, AbsolutePath certificateOutputName)
        {
            // Exportable allows the private key parameters to be exported further down through
            // ToXmlString(true).
            var cert = new X509Certificate2(p12Cert.Value, p12Password, X509KeyStorageFlags.Exportable);
            if (!cert.HasPrivateKey)
            {
                throw new ArgumentException(
                    "Certificate needs a private key to sign the firmware description XML document");
            }

            byte[] certificate;
            // The public certificate is written to sdk.crt in PEM form before the data is signed.
            using (
                var fs = File.Open(certificateOutputName.Value, FileMode.Create, FileAccess.Write,
                    FileShare.Write))
            {
                certificate = (cert.Export(X509ContentType.Cert));
                EncodePemCertificate(certificate, fs);
            }


            string strPrivateKey = cert.PrivateKey.ToXmlString(true);
            // The private key is copied through its XML form into a new RSA provider, and that
            // provider does the signing.
            RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(new CspParameters(24))
            {
                PersistKeyInCsp = false,
            };
            rsaProvider.FromXmlString(strPrivateKey);

            // Produces an RSA PKCS#1 v1.5 signature over the SHA-256 hash of the stream's bytes,
            // starting at its current position.
            return rsaProvider.SignData(data, "SHA256");
        }

        /// <summary>
        /// Writes DER bytes as PEM: base64 in lines of 64 characters with LF endings, between the
        /// BEGIN and END markers. Disposing the writer also closes destination.
        /// </summary>
        private static void EncodePemCertificate(byte[] rawCertificate, Stream destination)
        {
            using (var writer = new StreamWriter(destination))

            /* make sure that the same line endings are used as for GNU/Linux */
            {
                writer.NewLine = "\n";
                writer.WriteLine("-----BEGIN CERTIFICATE-----");
                var base64 = Convert.ToBase64String(rawCertificate);
                // A 1000-byte certificate gives 1336 base64 characters, which makes 20 full lines
                // and a final line of 56.
                for (int offset = 0; offset < base64.Length; offset += 64)
                {
                    writer.WriteLine(base64.Substring(offset, Math.Min(base64.Length - offset, 64)));
                }

                writer.WriteLine("-----END CERTIFICATE-----");
            }
        }
    }
}
