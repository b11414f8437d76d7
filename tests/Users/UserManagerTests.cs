/*
 * Tests the engine's user manager, with each test getting fresh engine parts because xUnit builds
 * a new instance per test and Dispose releases them. Authorization is off until the first
 * administrator is added; from then on, adding or updating users and switching authorization off
 * depend on the calling client's UserId and role. Tests create users with NewUser, add them as
 * m_nobody or as the admin client that AddAdmin returns, and then check the error codes. They also
 * check the protocol events, each user's device list and each user's config files.
 */
namespace SmartGraph3.Tests.Users
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using Lorlelio.SmartGraph3.BackgroundServices.UserManager.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
	using Lorlelio.SmartGraph3.BusinessLayer.User.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.User.Model;
	using SmartGraph3.Tests.Engine;
	using Xunit;

	public class UserManagerTests : IDisposable
	{
		private readonly EngineParts m_engine = new EngineParts();
		/// <summary>
		/// A GUI client whose UserId is never set; the tests use it for calls made with no one
		/// logged on.
		/// </summary>
		private readonly SG3GuiClient m_nobody = new SG3GuiClient(true);

		public void Dispose()
		{
			m_engine.Dispose();
		}

		private static SG3User NewUser(string name, SG3UserRoleTypeEnum role, string password)
		{
			// Only the hash from SG3PasswordHasher is stored, and Logon later checks a password
			// against it; every user gets a new Guid as its UserId.
			return new SG3User { UserId = Guid.NewGuid(), UserName = name, UserRole = role, PasswordHash = new SG3PasswordHasher().HashPassword(password) };
		}

		/// <summary>
		/// What the logon dialog checks: the user by name, then the password against its hash.
		/// </summary>
		private SG3UserErrorEnum Logon(string name, string password)
		{
			ISG3User user = m_engine.UserManager.GetUserByName(m_nobody, name);
			// An unknown name gives UserNotFound without calling the hasher; otherwise the
			// hasher's result is returned as it stands, e.g. NoError for "anna1" and
			// PasswordInvalid for "anna2" in the first test.
			return user == null ? SG3UserErrorEnum.UserNotFound : new SG3PasswordHasher().VerifyHashedPassword(user.PasswordHash, password);
		}

		private SG3GuiClient AddAdmin()
		{
			SG3User admin = NewUser("Administrator", SG3UserRoleTypeEnum.Administrator, "secret1");
			// Added as m_nobody; the first test shows this works for this first Administrator,
			// while a DataViewer added the same way beforehand is refused.
			Assert.Equal(SG3UserErrorEnum.NoError, m_engine.UserManager.AddUser(m_nobody, admin));
			// The client counts as the administrator only through its UserId, which matches the
			// stored user's id.
			return new SG3GuiClient(true) { UserId = admin.UserId };
		}

		[Fact]
		public void FirstAdministratorEnablesAuthorizationAndManagesUsers()
		{
			ISG3UserManager users = m_engine.UserManager;
			Assert.False(users.GetUserAuthorizationEnabled(m_nobody));
			Assert.Equal(SG3UserErrorEnum.UserNotAuthorized, users.AddUser(m_nobody, NewUser("Anna", SG3UserRoleTypeEnum.DataViewer, "anna1")));
			SG3GuiClient admin = AddAdmin();
			Assert.True(users.GetUserAuthorizationEnabled(m_nobody));

			SG3User anna = NewUser("Anna", SG3UserRoleTypeEnum.DataViewer, "anna1");
			Assert.Equal(SG3UserErrorEnum.UserNotAuthorized, users.AddUser(m_nobody, anna));
			Assert.Equal(SG3UserErrorEnum.NoError, users.AddUser(admin, anna));
			// The name check ignores case: "anna" clashes with the stored "Anna".
			Assert.Equal(SG3UserErrorEnum.UserNameDuplicate, users.AddUser(admin, NewUser("anna", SG3UserRoleTypeEnum.DataViewer, "x")));

			// Anna may change her own data but not her role; the admin may
			var anna_client = new SG3GuiClient(true) { UserId = anna.UserId };
			ISG3User found = users.GetUserByName(anna_client, "Anna");
			Assert.Equal(anna.UserId, found.UserId);
			found.Email = "anna@example.org";
			Assert.Equal(SG3UserErrorEnum.NoError, users.UpdateUser(anna_client, found));
			found.UserRole = SG3UserRoleTypeEnum.Administrator;
			Assert.Equal(SG3UserErrorEnum.UserNotAuthorized, users.UpdateUser(anna_client, found));
			found.UserRole = SG3UserRoleTypeEnum.DeviceManager;
			Assert.Equal(SG3UserErrorEnum.NoError, users.UpdateUser(admin, found));

			// a copy was handed out: changing it does not change the stored user
			found.Email = "changed";
			// Reads the user back through a second SG3UserManager over the same engine parts, so
			// the check looks at what was stored and not at the object held in found.
			ISG3User stored = new SG3UserManager(m_engine).GetUserById(admin, anna.UserId);
			Assert.Equal("anna@example.org", stored.Email);
			Assert.Equal(SG3UserRoleTypeEnum.DeviceManager, stored.UserRole);
			// The administrator and Anna.
			Assert.Equal(2, users.GetUserList(admin).Count);

			Assert.Equal(SG3UserErrorEnum.NoError, Logon("Anna", "anna1"));
			Assert.Equal(SG3UserErrorEnum.PasswordInvalid, Logon("Anna", "anna2"));
			Assert.Equal(SG3UserErrorEnum.UserNotFound, Logon("Bert", "anna1"));
		}

		/// <summary>
		/// Each deleted user is protocolled once: Bert deleted as the user list dialog does it, the
		/// others by switching the authorization off.
		/// </summary>
		[Fact]
		public void DisablingAuthorizationRemovesAllUsersAndProtocolsThem()
		{
			var deleted = new List<IProtocolEvent>();
			m_engine.ProtocolManager.ProtocolEventAdded += (sender, e) => { if (e.EventType.EventType == EventTypeEnum.UserDeleted) deleted.Add(e); };
			SG3GuiClient admin = AddAdmin();
			SG3User anna = NewUser("Anna", SG3UserRoleTypeEnum.DataViewer, "anna1");
			m_engine.UserManager.AddUser(admin, anna);
			SG3User bert = NewUser("Bert", SG3UserRoleTypeEnum.DataViewer, "bert1");
			m_engine.UserManager.AddUser(admin, bert);
			Assert.Equal(SG3UserErrorEnum.NoError, m_engine.UserManager.DeleteUser(admin, bert));

			// Anna is a DataViewer, so she may not switch authorization off.
			Assert.Equal(SG3UserErrorEnum.UserNotAuthorized, m_engine.UserManager.DisableUserAuthentication(new SG3GuiClient(true) { UserId = anna.UserId }));
			Assert.Equal(SG3UserErrorEnum.NoError, m_engine.UserManager.DisableUserAuthentication(admin));

			Assert.False(new SG3UserManager(m_engine).GetUserAuthorizationEnabled(m_nobody));
			// Sorting makes the check independent of the order of the events; Bert appears once,
			// although he was deleted before authorization was switched off.
			Assert.Equal(new[] { "Administrator", "Anna", "Bert" }, deleted.Select(e => e.AdditionalObjectInfo).OrderBy(s => s));
		}

		[Fact]
		public void UserLimitedToDevicesSeesOnlyThose()
		{
			m_engine.DataSource.InstallDemoData(m_nobody);
			// The demo device is reused as a second device: it gets a new SG3 id, number 2,
			// device-specific id 42 and new sensor ids, and the admin's count of 2 shows SetDevice
			// stored it beside the first.
			IDevice second = m_engine.DataSource.GetDeviceBySG3Id(m_nobody, DataStoreTests.DemoDeviceId);
			second.SG3DeviceId = Guid.NewGuid();
			second.SG3DeviceNr = 2;
			second.ConfigData.DeviceSpecificId = 42;
			foreach (ISensorChannel channel in second.SensorList)
				channel.SG3SensorId = Guid.NewGuid();
			Assert.True(m_engine.DataSource.SetDevice(m_nobody, second, false));

			SG3GuiClient admin = AddAdmin();
			SG3User anna = NewUser("Anna", SG3UserRoleTypeEnum.DataViewer, "anna1");
			// With device assignment active, Anna sees only the devices she is assigned; the admin
			// has no assignment and sees both.
			anna.DeviceAssignmentActive = true;
			anna.AddDevice(second.SG3DeviceId);
			m_engine.UserManager.AddUser(admin, anna);

			IDeviceList anna_devices = m_engine.DataSource.GetUserDevices(m_nobody, m_engine.UserManager.GetUserById(admin, anna.UserId));
			Assert.Equal(second.SG3DeviceId, Assert.Single(anna_devices).SG3DeviceId);
			Assert.Equal(2, m_engine.DataSource.GetUserDevices(m_nobody, m_engine.UserManager.GetUserById(admin, admin.UserId)).Count);
		}

		[Fact]
		public void ConfigFilesAreKeptPerUser()
		{
			var store = m_engine.UserSpecificConfigFileStore;
			SG3User anna = NewUser("Anna", SG3UserRoleTypeEnum.DataViewer, "anna1");
			SG3User bert = NewUser("Bert", SG3UserRoleTypeEnum.DataViewer, "bert1");
			byte[] layout = Encoding.UTF8.GetBytes("<GuiConfig/>");

			Assert.True(store.WriteConfigFile(anna, "ViewConfiguration.xml", layout));
			byte[] read = null;
			Assert.True(store.ReadConfigFile(anna, "ViewConfiguration.xml", ref read));
			Assert.Equal(layout, read);

			Assert.False(store.ConfigFileExists(bert, "ViewConfiguration.xml"));
			Assert.False(store.ReadConfigFile(bert, "ViewConfiguration.xml", ref read));
			// A file name that climbs out with ".." is refused, and WriteConfigFile returns false.
			Assert.False(store.WriteConfigFile(anna, @"..\ViewConfiguration.xml", layout));
		}
	}
}
