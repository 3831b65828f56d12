/*
 * Runs a command-line tool that sends a verb and its arguments either to the DeliveryCore courier
 * store or to the Util, EncryptPassWord and DESEncrypt helpers, and prints the results to the
 * console. Each store verb composes a new MEF container through Users, with ConsoleLogger supplied
 * as the ILoggerFacade export, so the service's log messages appear on the console. Main returns 0
 * for a known verb, and prints the usage text and returns 1 for anything else.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

using com.rentalia.Modules.DeliveryCore.Interfaces;
using com.rentalia.Utils;
using Microsoft.Practices.Prism.Logging;
using StockTraderRI.Infrastructure.Models;

namespace Example
{
    /// <summary>
    /// Does the host shell's part: composes the DeliveryCore module with MEF and hands it a logger.
    /// </summary>
    class Program
    {
        class ConsoleLogger : ILoggerFacade
        {
            public void Log(string message, Category category, Priority priority)
            {
                Console.WriteLine("{0} ({1}): {2}", category, priority, message);
            }
        }

        static int Main(string[] args)
        {
            string verb = args.Length > 0 ? args[0] : string.Empty;
            // The switch key joins the verb to the number of arguments after it, so "load
            // 0990000001" becomes "load/1". A known verb with the wrong count, or no arguments at
            // all ("/-1"), falls to default.
            switch (verb + "/" + (args.Length - 1))
            {
                case "save/3":
                    // The arguments are taken in the order mobile, name, logo; saving a mobile
                    // that already exists replaces that courier.
                    Users().SaveDeliveryUser(new DeliveryUserInfo { Mobile = args[1], Name = args[2], Logo = args[3] });
                    break;
                case "load/1":
                    // LoadDeliveryUser returns null for an unknown mobile, so the check is needed
                    // before formatting.
                    DeliveryUserInfo user = Users().LoadDeliveryUser(args[1]);
                    Console.WriteLine(user == null ? "No courier with mobile " + args[1] : Line(user));
                    break;
                case "list/0":
                    foreach (DeliveryUserInfo each in Users().FillDeliveryUsers())
                    {
                        Console.WriteLine(Line(each));
                    }
                    break;
                case "remove/1":
                    Users().RemoveDeliveryUser(args[1]);
                    break;
                case "encrypt/2":
                    Console.WriteLine(Util.Encrypt(args[1], args[2]));
                    break;
                case "decrypt/2":
                    // A key other than the one used to encrypt makes Decrypt throw
                    // CryptographicException, which nothing here catches.
                    Console.WriteLine(Util.Decrypt(args[1], args[2]));
                    break;
                case "encryptfile/3":
                    Util.EncryptFile(args[1], args[2], args[3]);
                    break;
                case "decryptfile/3":
                    // DecryptFile reports success as a bool, which prints as True or False; it is
                    // False for a wrong password or an altered file.
                    Console.WriteLine(Util.DecryptFile(args[1], args[2], args[3]));
                    break;
                case "salt/0":
                    Console.WriteLine(EncryptPassWord.CreateSalt());
                    break;
                case "hashpwd/2":
                    Console.WriteLine(EncryptPassWord.EncryptPwd(args[1], args[2]));
                    break;
                case "desencrypt/2":
                    // For the same text and key this gives the same cipher as Util.Encrypt, so the
                    // decrypt verb reverses it.
                    Console.WriteLine(new DESEncrypt().EncryptString(args[1], args[2]));
                    break;
                case "urlencode/1":
                    Console.WriteLine(Util.UrlEncode(args[1]));
                    break;
                case "apppath/0":
                    Console.WriteLine(Util.AppPath);
                    break;
                default:
                    Console.WriteLine(@"Verbs:
  save MOBILE NAME LOGO | load MOBILE | list | remove MOBILE
  encrypt TEXT KEY | decrypt TEXT KEY   (KEY has 8 characters)
  encryptfile IN OUT PASSWORD | decryptfile IN OUT PASSWORD
  salt | hashpwd PASSWORD SALT | desencrypt TEXT KEY
  urlencode TEXT | apppath");
                    return 1;
            }
            return 0;
        }

        /// <summary>
        /// Every call builds a fresh container, so one service instance is shared only within that
        /// container. The logger is added before the service is requested so that it is available
        /// when the service is composed.
        /// </summary>
        static IDeliveryUserService Users()
        {
            var container = new CompositionContainer(new AssemblyCatalog(typeof(IDeliveryUserService).Assembly));
            container.ComposeExportedValue<ILoggerFacade>(new ConsoleLogger());
            return container.GetExportedValue<IDeliveryUserService>();
        }

        static string Line(DeliveryUserInfo user)
        {
            return string.Format("{0}  {1}  {2}", user.Mobile, user.Name, user.Logo);
        }
    }
}
