using System.IO;
using Xunit;

namespace UPSMonitorService.Tests
{
    public class SettingTests
    {
        static readonly string[] Files = { "Set.imy", "Config.imy", "Panel.imy" };

        [Fact]
        public void SettingsSavedFromDefaultsLoadBackWithTheSameValues()
        {
            string Dir = TestFolder.Make();
            Setting Saved = new Setting();
            Saved.SetPath(Dir);
            // the four default machines stay; a few other values differ from the defaults, so a load that read nothing shows
            Saved.ConnectType = "RJ45";
            Saved.MachineName[1] = "North UPS";
            Saved.WebServerEnable = true;
            Saved.MailPort = 465;
            Saved.MailAlarmSnedEnable[2] = true;
            Saved.MeterArrayIndex[8] = 7;
            Saved.WebServerPassword = "web-secret";
            Saved.MailPassword = "mail-secret";
            Saved.SMSPassword = "sms-secret";
            Saved.SaveSetIMY();
            Saved.SaveConfig();
            Saved.SaveArgument();
            Saved.SavePanel();
            // Texts of the first save; a save from the loaded object must match them byte for
            // byte.
            string[] Texts = new string[Files.Length];
            for (int i = 0; i < Files.Length; i++)
                Texts[i] = File.ReadAllText(Path.Combine(Dir, Files[i]));

            Setting Loaded = new Setting();
            Loaded.SetPath(Dir);
            Loaded.LoadSetting();

            Assert.Equal("web-secret", Loaded.WebServerPassword);
            Assert.Equal("mail-secret", Loaded.MailPassword);
            Assert.Equal("sms-secret", Loaded.SMSPassword);
            Assert.Equal("North UPS", Loaded.MachineName[1]);
            // The whole array is compared, element by element.
            Assert.Equal(Saved.MachineID, Loaded.MachineID);
            string Again = TestFolder.Make();
            // A fresh folder, so each file compared below was written by the loaded object, not
            // left over from the first save.
            Loaded.SetPath(Again);
            Loaded.SaveSetIMY();
            Loaded.SaveConfig();
            Loaded.SavePanel();
            for (int i = 0; i < Files.Length; i++)
                Assert.Equal(Texts[i], File.ReadAllText(Path.Combine(Again, Files[i])));
        }

        [Fact]
        public void PasswordsDecryptOnlyWithTheKeyTheyWereEncryptedWith()
        {
            string Secret = CODE.Security.Encrypt("web-secret", "12:34:56");
            // The cipher text is lowercase hex, two digits per byte.
            Assert.Matches("^([0-9a-f]{2})+$", Secret);
            Assert.Equal("web-secret", CODE.Security.Decrypt(Secret, "12:34:56"));
            // A wrong key must return other text rather than throw.
            Assert.NotEqual("web-secret", CODE.Security.Decrypt(Secret, "21:43:56"));
        }
    }
}
