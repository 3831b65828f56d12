/*
 * Tests the courier store through the same MEF composition the host uses, with the test class
 * itself exported as the logger so the service's messages collect in messages. xUnit creates a new
 * instance for each test, so each test gets its own container, and Dispose removes both test
 * mobiles afterwards. One test writes a courier file straight into a Users folder under the system
 * temp path, which shows the service reading one XML file per mobile.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using com.rentalia.Modules.DeliveryCore.Interfaces;
using Microsoft.Practices.Prism.Logging;
using StockTraderRI.Infrastructure.Models;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Composes the service as the host does; the mobile numbers are the tests' own and are removed after each test.
    /// </summary>
    public class DeliveryUserServiceTests : IDisposable, ILoggerFacade
    {
        /// <summary>
        /// Dispose deletes these two mobiles after every test, so any store entry with either
        /// number does not survive a run.
        /// </summary>
        const string Ann = "0990000001", Bob = "0990000002";
        /// <summary>
        /// The tests compare this list as a whole, so it must hold only what this instance's
        /// service logged.
        /// </summary>
        readonly List<string> messages = new List<string>();
        readonly CompositionContainer container;
        readonly IDeliveryUserService service;

        public DeliveryUserServiceTests()
        {
            container = new CompositionContainer(new AssemblyCatalog(typeof(IDeliveryUserService).Assembly));
            container.ComposeExportedValue<ILoggerFacade>(this);
            service = container.GetExportedValue<IDeliveryUserService>();
        }

        void ILoggerFacade.Log(string message, Category category, Priority priority)
        {
            messages.Add(message);
        }

        public void Dispose()
        {
            // This also runs after tests that never stored Ann or Bob, so removing an absent
            // mobile is expected to pass without error.
            service.RemoveDeliveryUser(Ann);
            service.RemoveDeliveryUser(Bob);
        }

        static DeliveryUserInfo User(string mobile, string name)
        {
            return new DeliveryUserInfo { Mobile = mobile, Name = name, Logo = name + ".png" };
        }

        [Fact]
        public void SaveWritesTheCourierAndLogsIt()
        {
            service.SaveDeliveryUser(User(Ann, "Ann"));
            // Exactly one message is logged, built as "Save: " + name + ", " + mobile, for example
            // "Save: Ann, 0990000001".
            Assert.Equal(new[] { "Save: Ann, " + Ann }, messages);
            DeliveryUserInfo loaded = service.LoadDeliveryUser(Ann);
            Assert.Equal(new[] { "Ann", Ann, "Ann.png" }, new[] { loaded.Name, loaded.Mobile, loaded.Logo });
        }

        [Fact]
        public void LoadLeavesMissingAttributesNullAndGivesNullForAnUnknownMobile()
        {
            string users = Path.Combine(Path.GetTempPath(), "contoso-delivery", "Users");
            Directory.CreateDirectory(users);
            // The file is written directly rather than through Save, so that a User element
            // without a Logo attribute can be loaded.
            File.WriteAllText(Path.Combine(users, Bob + ".xml"), "<Data><User Name=\"Bob\" Mobile=\"" + Bob + "\" /></Data>");
            DeliveryUserInfo loaded = service.LoadDeliveryUser(Bob);
            Assert.Equal("Bob", loaded.Name);
            Assert.Equal(Bob, loaded.Mobile);
            Assert.Null(loaded.Logo);
            // Ann is not saved in this test, and the previous test's Dispose removed it.
            Assert.Null(service.LoadDeliveryUser(Ann));
        }

        [Fact]
        public void FillDeliveryUsersListsEverySavedCourier()
        {
            service.SaveDeliveryUser(User(Ann, "Ann"));
            service.SaveDeliveryUser(User(Bob, "Bob"));
            // ToDictionary throws on a repeated mobile, so this also checks that each courier is
            // listed once; other couriers may be listed too.
            var names = service.FillDeliveryUsers().ToDictionary(user => user.Mobile, user => user.Name);
            Assert.Equal("Ann", names[Ann]);
            Assert.Equal("Bob", names[Bob]);
        }

        [Fact]
        public void RemoveDeletesOnlyThatCourier()
        {
            service.SaveDeliveryUser(User(Ann, "Ann"));
            service.SaveDeliveryUser(User(Bob, "Bob"));
            service.RemoveDeliveryUser(Ann);
            Assert.Null(service.LoadDeliveryUser(Ann));
            var mobiles = service.FillDeliveryUsers().Select(user => user.Mobile).ToList();
            Assert.DoesNotContain(Ann, mobiles);
            Assert.Contains(Bob, mobiles);
        }

        [Fact]
        public void SaveRejectsNullAndOverwritesTheSameMobile()
        {
            Assert.Throws<ArgumentNullException>(() => service.SaveDeliveryUser(null));
            service.SaveDeliveryUser(User(Ann, "Ann"));
            service.SaveDeliveryUser(User(Ann, "Anna"));
            Assert.Equal("Anna", service.LoadDeliveryUser(Ann).Name);
            // Single shows that the second save replaced the entry instead of adding another.
            Assert.Single(service.FillDeliveryUsers(), user => user.Mobile == Ann);
        }

        [Fact]
        public void TheContainerHandsOutOneSharedService()
        {
            // A second request to the same container returns the identical instance.
            Assert.Same(service, container.GetExportedValue<IDeliveryUserService>());
        }
    }
}
