/*
 * Stores each delivery user as its own XML file, named after the user's mobile value, in a Users
 * folder under a contoso-delivery folder in the system temp directory. FillDeliveryUsers lists the
 * .xml files there and passes each file name, without its extension, to LoadDeliveryUser, so the
 * file name is the record key. SaveDeliveryUser and RemoveDeliveryUser create the folder when it
 * is absent, then rewrite or delete a single file. MEF exports one shared instance and supplies
 * its logger through the constructor.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using com.rentalia.Modules.DeliveryCore.Interfaces;
using System.Collections.ObjectModel;
using Microsoft.Practices.Prism.Logging;
using StockTraderRI.Infrastructure.Models;

namespace com.rentalia.Modules.DeliveryCore.Services
{
    /// <summary>
    /// With the shared creation policy, every importer of IDeliveryUserService receives the same
    /// instance.
    /// </summary>
    [Export(typeof(IDeliveryUserService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DeliveryUserService : IDeliveryUserService
    {
        [ImportingConstructor]
        public DeliveryUserService(ILoggerFacade logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// GetTempPath ends with a directory separator, so the formats below append the folder name
        /// directly.
        /// </summary>
        private string DataPath = Path.GetTempPath();
        private ILoggerFacade logger;

        public ObservableCollection<DeliveryUserInfo> FillDeliveryUsers()
        {
            string dataPathUsers = string.Format("{0}{1}\\{2}", DataPath, "contoso-delivery", "Users");

            if (!Directory.Exists(dataPathUsers))
            {
                return new ObservableCollection<DeliveryUserInfo>();
            }

            // A file named 5551234.xml gives the key 5551234, which LoadDeliveryUser turns back
            // into the same path.
            var users = new ObservableCollection<DeliveryUserInfo>(
				Directory.GetFiles(dataPathUsers, "*.xml", SearchOption.TopDirectoryOnly)
				.Select(file => new FileInfo(file))
				.Select(info => info.Name.Replace(".xml", string.Empty))
                .Select(id => LoadDeliveryUser(id)).ToList());

            return users;
        }

        public DeliveryUserInfo LoadDeliveryUser(string mobile)
        {
            string fileToLoad = string.Format("{0}{1}\\{2}\\{3}.xml", DataPath, "contoso-delivery", "Users", mobile);
            // A key with no file returns null instead of throwing.
            if (!File.Exists(fileToLoad))
            {
                return null;
            }
            XDocument doc = XDocument.Load(fileToLoad);
            // Expects a Data root with a User child, and any missing attribute leaves its matching
            // property at its default.
            XElement user = doc.Element("Data").Element("User");

            DeliveryUserInfo userInfo = new DeliveryUserInfo();
            if (user.Attribute("Name") != null)
            {
                userInfo.Name = user.Attribute("Name").Value;
            }
            if (user.Attribute("Mobile") != null)
            {
                userInfo.Mobile = user.Attribute("Mobile").Value;
            }
            if (user.Attribute("Logo") != null)
            {
                userInfo.Logo = user.Attribute("Logo").Value;
            }
            return userInfo;
        }

        public void SaveDeliveryUser(DeliveryUserInfo user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }
            string dataPathUsers = string.Format("{0}{1}\\{2}", DataPath, "contoso-delivery", "Users");
            if (!Directory.Exists(dataPathUsers))
            {
                Directory.CreateDirectory(dataPathUsers);
            }
            // The file name comes from user.Mobile, so saving a record with a changed mobile
            // writes a new file and leaves the old one in place.
            string fileToSave = string.Format("{0}{1}\\{2}\\{3}.xml", DataPath, "contoso-delivery", "Users", user.Mobile);

            // An existing file is reloaded and its Data element emptied, so the saved file holds
            // exactly one User element.
            XDocument doc = File.Exists(fileToSave) ? XDocument.Load(fileToSave) : new XDocument();
            var data = doc.Element("Data");
            if (data == null)
            {
                data = new XElement("Data");
                doc.Add(data);
            }
            else
            {
                data.RemoveAll();
            }

            XElement newUser = new XElement("User",
                new XAttribute("Name", user.Name),
                new XAttribute("Mobile", user.Mobile),
                new XAttribute("Logo", user.Logo));
            data.Add(newUser);
            doc.Save(fileToSave);
            string message = string.Format("Save: {0}, {1}", user.Name, user.Mobile);
            // Logs at debug level with low priority only after the file has been written.
            logger.Log(message,Category.Debug,Priority.Low);
        }

        public void RemoveDeliveryUser(string mobile)
        {
            string dataPathUsers = string.Format("{0}{1}\\{2}", DataPath, "contoso-delivery", "Users");
            if (!Directory.Exists(dataPathUsers))
            {
                Directory.CreateDirectory(dataPathUsers);
            }

            string fileToDelete = string.Format("{0}{1}\\{2}\\{3}.xml", DataPath, "contoso-delivery", "Users", mobile);
            // Removing a key that has no file does nothing.
            if (File.Exists(fileToDelete))
            {
                File.Delete(fileToDelete);
            }
        }
    }
}
