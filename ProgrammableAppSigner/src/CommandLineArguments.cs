/*
 * Turns the raw argument array into a validated CommandLineArguments value. Paths are resolved
 * against the given working directory, and the MAC is normalised and then checked against a
 * pattern. An optional archive name is made to end in .zip, and a certificate lying in the
 * application directory is refused. Every rejection is raised as InvalidCommandLineException,
 * which Main turns into the usage text followed by the message.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace ProgrammableAppSigner
{
    public struct CommandLineArguments
    {
        /// <summary>
        /// Used when no fifth argument is given; the archive is then placed inside the application
        /// input directory.
        /// </summary>
        public const string DefaultAppArchiveName = "app.zip";

        public const string Help = "Usage:\n  ProgrammableAppSigner.exe <App directory> <sdk.p12> <sdk password> <MAC> (<zip name>)\n" +
                                   "Examples:\n  " +
                                   @"ProgrammableAppSigner.exe C:\Project\TestApp\bin\release C:\SDK\sdk.p12 yourpassword 01:23:45:67:89:ab" +
                                   "\n  " +
                                   @"ProgrammableAppSigner.exe C:\Project\TestApp\bin\release C:\SDK\sdk.p12 yourpassword 01:23:45:67:89:ab application.zip";

        public AbsolutePath ApplicationInputDirectory;

        public AbsolutePath PrivateKeyCertificatePath;

        public string PrivateKeyCertificatePassword;

        public string Mac;

        public AbsolutePath ZipName;

        public static CommandLineArguments Parse(string[] arguments, AbsolutePath workingDirectory)
        {
            // Arguments beyond the fifth are ignored.
            if (arguments.Length < 4)
            {
                throw new InvalidCommandLineException("You have to pass at least four arguments.");
            }

            AbsolutePath inputDir = AbsolutePath.FromRelativePath(arguments[0], workingDirectory);
            // Before the MAC is checked, it is uppercased and its dashes become colons, so
            // 01-23-45-67-89-ab is stored as 01:23:45:67:89:AB.
            var commandLineArguments = new CommandLineArguments
            {
                ApplicationInputDirectory = inputDir,
                PrivateKeyCertificatePath = AbsolutePath.FromRelativePath(arguments[1], workingDirectory),
                PrivateKeyCertificatePassword = arguments[2],
                Mac = arguments[3].ToUpper().Replace('-', ':'),
                /* strings that end with .zip will simply be interpreted as .zip - files, and thus a valid input */
                ZipName = inputDir.Combine(DefaultAppArchiveName),
            };

            // Accepts exactly six two-digit hexadecimal groups joined by colons, anchored at both
            // ends.
            var regex = new Regex("^[0-9a-fA-F]{2}(((:[0-9a-fA-F]{2}){5})|((:[0-9a-fA-F]{2}){5}))$");
            if (!regex.IsMatch(commandLineArguments.Mac))
            {
                throw new InvalidCommandLineException("The fourth argument does not look like a MAC address");
            }

            if (arguments.Length >= 5)
            {
                try
                {
                    commandLineArguments.ZipName = AbsolutePath.FromRelativePath(arguments[4], workingDirectory);
                    var extension = Path.GetExtension(commandLineArguments.ZipName.Value);
                    // A name with any other extension, or with none, gets .zip added: application
                    // becomes application.zip and app.tar becomes app.tar.zip, while app.ZIP is
                    // kept as it is.
                    if (extension != null && extension.ToLower() != ".zip")
                    {
                        commandLineArguments.ZipName = commandLineArguments.ZipName.AppendToLastComponent(".zip");
                    }
                }
                catch (ArgumentException ex)
                {
                    // Invalid path characters surface from the path handling as ArgumentException
                    // and are reported as a command line error.
                    throw new InvalidCommandLineException("Invalid archive name: " + ex.Message);
                }
            }

            // check if the certificate is inside APP directory and abort, as leaking this may have serious consequences.
            var certFilename = Path.GetFileName(commandLineArguments.PrivateKeyCertificatePath.Value);
            // The certificate path is compared as a URI with the application directory plus the
            // certificate's file name, which matches when the certificate sits directly in the
            // directory that is later packed into the archive.
            var certInAppDirectory = new Uri(commandLineArguments.ApplicationInputDirectory.Combine(certFilename).Value);
            var certLocation = new Uri(commandLineArguments.PrivateKeyCertificatePath.Value);
            if (certInAppDirectory == certLocation)
            {
                throw new InvalidCommandLineException(string.Format("Please do not put your private key certificate ({0}) into the application directory. It would be undesirable to deliver this secret piece of information to someone else.", certFilename));
            }

            return commandLineArguments;
        }
    }

    /// <summary>
    /// Signals an unusable command line; Main prints its message after the usage text and returns
    /// 1.
    /// </summary>
    public class InvalidCommandLineException : Exception
    {
        public InvalidCommandLineException(string mistake)
            : base(mistake)
        {
        }
    }
}
