/*
 * Command-line tool that writes an encrypted file holding a numeric login and a password, and
 * reads such a file back. Main picks the action from the argument count. WriteEncrypted stores
 * login then password as a two-item list through InfoHasher, and ReadLoginAndPassword relies on
 * that same order. Failures end the process with exit code 1.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MAMInfoHash
{
    public class MAMInfoHasher
    {
        /// <summary>
        /// Relative path, so it resolves against the working directory.
        /// </summary>
        public const string DefaultFile = "connectionInfo.dat";

        private const int ERROR_OUT = 1;

        private static void Main(string[] args)
        {
            // For example, "42 pw" writes to connectionInfo.dat and "42 pw out.dat" writes to
            // out.dat; the three-argument case never checks for "test".
            switch (args.Length)
            {
                case 1:
                    {
                        if (args[0] == "test")
                        {
                            WriteDecryptedData(DefaultFile);
                        }
                        else
                        {
                            PrintUsageInfo();
                        }
                        break;
                    }
                case 2:
                    {
                        if (args[0] == "test")
                        {
                            WriteDecryptedData(args[1]);
                        }
                        else
                        {
                            WriteEncrypted(args[0], args[1], DefaultFile);
                        }
                        break;
                    }
                case 3:
                    {
                        WriteEncrypted(args[0], args[1], args[2]);
                        break;
                    }
                default:
                    {
                        PrintUsageInfo();
                        break;
                    }
            }
        }

        private static void PrintUsageInfo()
        {
            Console.WriteLine("Usage Instructions");
            Console.WriteLine("Generate data file: {0} <login> <password> [optional file]", AppDomain.CurrentDomain.FriendlyName);
            // Ends the process, so printing usage always exits with code 1.
            Environment.Exit(ERROR_OUT);
        }

        private static void WriteDecryptedData(string fromFile)
        {
            // Ignores its argument; both test branches only print this.
            Console.WriteLine("Release version does not support test functionality");
        }

        private static void WriteEncrypted(string login, string pass, string toFile)
        {
            // Checked before writing, so "abc" or 3000000000, which is outside the int range,
            // leaves no file.
            if (!ValidateLogin(login))
            {
                Console.WriteLine("Invalid login: {0}. Has to be an integer", login);
                Environment.Exit(ERROR_OUT);
                return;
            }
            try
            {
                var hasher = new InfoHasher();
                var data = new List<string> { login, pass };
                var encrypted = hasher.Encrypt(data);
                // Overwrites any existing file; failures reach the catch below.
                File.WriteAllBytes(toFile, encrypted);
                Console.WriteLine("Wrote encrypted login data to file: {0}", toFile);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: {0}", ex.Message);
                Environment.Exit(ERROR_OUT);
            }
        }

        private static bool ValidateLogin(string login)
        {
            int l;
            return int.TryParse(login, out l);
        }

        public static bool ReadLoginAndPassword(string fromFile, out int login, out string password)
        {
            var encrypted = File.ReadAllBytes(fromFile);
            var hasher = new InfoHasher();
            var decrypted = hasher.DecryptStringsList(encrypted);
            // A list with fewer than two entries throws here; read and decryption errors propagate
            // to the caller instead of returning false.
            if (int.TryParse(decrypted[0], out login))
            {
                password = decrypted[1];
                return true;
            }
            login = 0;
            password = string.Empty;
            return false;
        }
    }
}
