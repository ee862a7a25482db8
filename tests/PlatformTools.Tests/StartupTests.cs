/*
 * Tests startup pieces. BelriniaApplication may start only once and sets the ru-RU culture, and
 * NativeAssemlyResolver loads wrapper assemblies from a folder chosen by process bitness.
 * BelriniaStartArgs parses key=value arguments. XmlSettings stores values by path, saves them and
 * reads them back, and it rejects malformed paths. LiteSharedTools keeps the external database and
 * elevation settings. BelriniaLisenseInfo reads licence text by type. The start test changes
 * process-wide culture, logging and assembly resolution, and it restores only the culture in
 * finally.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Xml;
using BDConfigObbelix;
using DeviceWork;
using Obbelix.Lite;
using PlatformTools.Protection;
using Xunit;

namespace PlatformTools.Tests
{
    public class StartupTests
    {
        private static string WrapperFolder
        {
            // The resolver joins the base directory and the relative path as plain text.
            get { return AppDomain.CurrentDomain.BaseDirectory + "natives/" + (Environment.Is64BitProcess ? "x64" : "x86"); }
        }

        /// <summary>
        /// Runs in another AppDomain through DoCallBack. It builds an assembly with one public
        /// type, PtNativeWrapper.Api, and saves it as PtNativeWrapper.dll in WrapperFolder.
        /// </summary>
        private static void WriteWrapper()
        {
            Directory.CreateDirectory(WrapperFolder);
            // Save access only writes the assembly to disk; it is never loaded into the test's
            // domain.
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PtNativeWrapper"), AssemblyBuilderAccess.Save, WrapperFolder);
            builder.DefineDynamicModule("PtNativeWrapper", "PtNativeWrapper.dll").DefineType("PtNativeWrapper.Api", TypeAttributes.Public).CreateType();
            builder.Save("PtNativeWrapper.dll");
        }

        [Fact]
        public void ApplicationStartsOnceAndLoadsWrappersFromTheBitnessFolder()
        {
            // A wrapper assembly, as a product ships it in natives/x86 and natives/x64, written from
            // another domain so that this one first meets it through the resolver.
            var folder = WrapperFolder;
            var domain = AppDomain.CreateDomain("writer", null, AppDomain.CurrentDomain.SetupInformation);
            domain.DoCallBack(WriteWrapper);
            // Unloading the writer domain discards its builder, so the test's domain has not
            // loaded the wrapper.
            AppDomain.Unload(domain);

            // The memory target gathers every log line at every level into log.Logs, which the
            // assertion below searches.
            var log = new NLog.Targets.MemoryTarget("memory");
            var config = new NLog.Config.LoggingConfiguration();
            config.AddRuleForAllLevels(log);
            NLog.LogManager.Configuration = config;

            // The culture is saved so that finally can restore it; the start sets ru-RU.
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // "natives/" is the relative folder that is joined with the base directory, as the
                // comment on WrapperFolder describes.
                new BelriniaApplication("natives/");
                Assert.Equal("ru-RU", Thread.CurrentThread.CurrentCulture.Name);
                Assert.Equal("ru-RU", Thread.CurrentThread.CurrentUICulture.Name);

                NativeAssemlyResolver.AddAssembly("PtNativeWrapper");
                var loaded = Assembly.Load("PtNativeWrapper, Version=0.0.0.0");
                // The resolver appends a backslash to the folder, so the expected location mixes
                // both separators, for example .../natives/x64\PtNativeWrapper.dll.
                Assert.Equal(folder + "\\PtNativeWrapper.dll", loaded.Location);
                Assert.NotNull(loaded.GetType("PtNativeWrapper.Api"));
                Assert.Contains(log.Logs, line => line.Contains("[NativeAssemlyResolver] Try to load assembly PtNativeWrapper"));
                // Once active, the resolver refuses to be activated again with another folder.
                Assert.False(NativeAssemlyResolver.Activate("other/"));
                // Giving a path for x86 but null for x64 throws ArgumentException.
                Assert.Throws<ArgumentException>(() => NativeAssemlyResolver.AddAssembly("x", "only/x86.dll", null));

                // A second start is refused, after the culture was set again.
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                // The second start throws, yet the culture is ru-RU again afterwards, so the
                // culture is set before the refusal.
                Assert.Throws<InvalidOperationException>(() => new BelriniaApplication(BelriniaApplication.NATIVES_DISABLED));
                Assert.Equal("ru-RU", Thread.CurrentThread.CurrentCulture.Name);
            }
            finally
            {
                // Both the culture and the UI culture are set back to the saved CurrentCulture.
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        /// <summary>
        /// Exposes the protected indexer and the SafeGetInt and SafeGetBool helpers for testing.
        /// </summary>
        private sealed class Args : BelriniaStartArgs
        {
            public Args(params string[] args) : base(args) { }
            public string Get(string key) { return this[key]; }
            public int? Int(string key) { return SafeGetInt(key); }
            public bool Bool(string key) { return SafeGetBool(key); }
        }

        [Fact]
        public void StartArgsFollowTheirParsingRules()
        {
            // Each entry tests one rule: an empty key, extra '=' signs, padded keys and values, a
            // bare flag, text that is not a number, duplicates, letter case and a blank entry.
            var args = new Args("=x", "a=b=c", "data=QQ==", "key =v", "flag", "off=FALSE", "no=no", "n=12a", "n2= 7", "dup=1", "dup=2", "Case=1", " ");
            Assert.Equal(string.Empty, args.Get("x"));
            // Only the first '=' splits the entry, so "a=b=c" gives key a and value "b=c", and
            // "QQ==" survives intact.
            Assert.Equal("b=c", args.Get("a"));
            Assert.Equal("QQ==", args.Get("data"));
            // The key "key " is trimmed to "key".
            Assert.Equal("v", args.Get("key"));
            // A bare entry with no '=' reads as true.
            Assert.True(args.Bool("flag"));
            // "FALSE" reads as false regardless of case, while "no" still reads as true; a missing
            // key gives false.
            Assert.False(args.Bool("off"));
            Assert.True(args.Bool("no"));
            Assert.False(args.Bool("missing"));
            // "12a" is not a number, so the result is null rather than an exception.
            Assert.Null(args.Int("n"));
            // Both the looked-up key " n2 " and the value " 7" are trimmed, which gives 7.
            Assert.Equal(7, args.Int(" n2 "));
            // With a duplicate key, the later entry wins: "dup" gives "2".
            Assert.Equal("2", args.Get("dup"));
            // Keys are case-sensitive: "Case=1" is not found under "case".
            Assert.Null(args.Get("case"));
            Assert.Throws<ArgumentNullException>(() => new Args(null));
        }

        /// <summary>
        /// A plain type with public fields and properties, two of them Nullable, used to test
        /// object storage.
        /// </summary>
        public class Window
        {
            public int Width;
            public string Title { get; set; }
            public double? Zoom { get; set; }
            public bool Maximized;
            public int? Left;
        }

        [Fact]
        public void SettingsAreWrittenByPathSavedAndReadBack()
        {
            // A unique temp path; the file does not exist until Save.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                // With false the file must already exist, so this throws. With true a new document
                // is started, and Loaded stays false.
                Assert.Throws<InvalidOperationException>(() => new XmlSettings(false, file));
                var settings = new XmlSettings(true, file);
                Assert.False(settings.Loaded);
                // In a path, '/' separates elements, ':' names an attribute, and [n] picks among
                // siblings of the same name.
                settings["server/host"] = "db";
                settings.SetKeyValue("server/port", 5432);
                settings.SetKeyValue("server:secure", true);
                // Indexes 0 and 1 create two sibling item elements, each with its own id
                // attribute.
                settings.SetKeyValue("list/item[0]:id", 1);
                settings.SetKeyValue("list/item[1]:id", 2);
                settings.SetKeyValue("blob", new byte[] { 1, 2, 3 });
                // The write stream is disposed before Save.
                using (var stream = settings.GetKeyWriteStream("stream"))
                    stream.Write(new byte[] { 9, 8 }, 0, 2);
                // Left is not set, so it is stored as null and stays null when read back.
                settings.SetKeyValue("window", new Window { Width = 640, Title = "Main", Zoom = 1.5, Maximized = true });
                // Save writes to the file given in the constructor; the second instance below
                // loads it with false.
                settings.Save();

                var again = new XmlSettings(false, file);
                Assert.True(again.Loaded);
                Assert.Equal("db", again.GetKeyString("server/host"));
                Assert.Equal(5432, again.GetKeyInt("server/port"));
                Assert.True(again.GetKeyBool("server:secure"));
                Assert.Equal(2, again.GetKeyInt("list/item[1]:id"));
                Assert.Equal(new byte[] { 1, 2, 3 }, again.GetKeyRaw("blob"));
                var read = new byte[2];
                again.GetKeyReadStream("stream").Read(read, 0, 2);
                Assert.Equal(new byte[] { 9, 8 }, read);
                var window = again.DeserializeObject<Window>("window");
                Assert.Equal(640, window.Width);
                Assert.Equal("Main", window.Title);
                Assert.Equal(1.5, window.Zoom);
                Assert.True(window.Maximized);
                // A member with no stored value takes its declared type's default: null for a Nullable.
                foreach (var empty in new[] { again.DeserializeObject<Window>("missing"), new ext.XmlSettings(true).DeserializeObject<Window>("missing") })
                {
                    // Both the loaded settings and a new ext.XmlSettings with no file give a
                    // Window whose Nullable members are null.
                    Assert.Null(empty.Zoom);
                    Assert.Null(empty.Left);
                }
                // A missing raw key gives an empty array, not null.
                Assert.Equal(new byte[0], again.GetKeyRaw("missing"));
                // "db" is not a number, so the default 7 is returned instead of an exception.
                Assert.Equal(7, again.GetKeyInt("server/host", 7));
                Assert.Equal("none", again.GetKeyString("server/user", "none"));
                Assert.Equal(0.5, again.GetKeyDouble("missing", 0.5));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void SettingsPathsRejectMalformedForms()
        {
            // Settings held in memory only, with no file behind them.
            var settings = new XmlSettings(true);
            // No b exists yet, so writing b[1] creates a single b; that element is then b[0], and
            // b[1] is still absent.
            settings["a/b[1]:id"] = "x";
            Assert.Equal("x", settings["a/b[0]:id"]);
            Assert.Null(settings["a/b[1]:id"]);
            // An attribute may only end a path; an element after it, or text after an index, is a
            // FormatException.
            Assert.Throws<FormatException>(() => settings["a:x/b"]);
            Assert.Throws<FormatException>(() => settings["a[1]x"]);
            // Negative indexes and empty element names, as in "//", are rejected.
            Assert.Throws<FormatException>(() => settings["a[-1]"]);
            Assert.Throws<FormatException>(() => settings["//"]);
            // An object cannot be stored as an attribute value.
            Assert.Throws<ArgumentException>(() => settings.SetKeyValue("a:obj", new Window()));
            // Saving settings that have no file path throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => settings.Save());
        }

        [Fact]
        public void ExternalDatabaseAndElevationAreKeptInSettings()
        {
            var settings = new XmlSettings(true);
            LiteSharedTools.DatabaseState state;
            // Empty settings give no parameters and the state NotSet.
            Assert.Null(LiteSharedTools.GetExternalDatabaseParams(settings, out state));
            Assert.Equal(LiteSharedTools.DatabaseState.NotSet, state);

            var info = new BDConnectInfo { BDName = "obbelix", Host = "db", Port = 5433, LoginAdmin = "admin", PasswordAdm = "secret" };
            // The state is a set of flags; External and AutoUpdate are stored together with all
            // five connection fields.
            LiteSharedTools.SetExternalDatabaseParams(settings, LiteSharedTools.DatabaseState.External | LiteSharedTools.DatabaseState.AutoUpdate, info);
            var read = LiteSharedTools.GetExternalDatabaseParams(settings, out state);
            Assert.Equal(LiteSharedTools.DatabaseState.External | LiteSharedTools.DatabaseState.AutoUpdate, state);
            // All five fields are compared in one array, so any mismatch fails the single
            // assertion.
            Assert.Equal(new object[] { "obbelix", "db", 5433, "admin", "secret" }, new object[] { read.BDName, read.Host, read.Port, read.LoginAdmin, read.PasswordAdm });

            // External without parameters is refused after the flags are stored.
            Assert.Throws<ArgumentNullException>(() => LiteSharedTools.SetExternalDatabaseParams(settings, LiteSharedTools.DatabaseState.External, null));
            // The flags remain stored even though the call threw.
            LiteSharedTools.GetExternalDatabaseParams(settings, out state);
            Assert.Equal(LiteSharedTools.DatabaseState.External, state);
            // A port of 0 makes the stored parameters unreadable, so the getter returns null.
            settings.SetKeyValue("database/port", 0);
            Assert.Null(LiteSharedTools.GetExternalDatabaseParams(settings, out state));

            // Elevation is off while nothing is stored, and it reads back as true once set.
            Assert.False(LiteSharedTools.GetShellElevate(settings));
            LiteSharedTools.SetShellElevate(settings, true);
            Assert.True(LiteSharedTools.GetShellElevate(settings));
            Assert.Throws<ArgumentNullException>(() => LiteSharedTools.GetShellElevate(null));
        }

        [Fact]
        public void LicenceTextIsReadByItsTypeAndWrittenBack()
        {
            // Device-type licence text: each Device entry maps a type to its count, here type 5 to
            // 10 and type 7 to 2.
            const string byDevice = "<root><Devices><Device AtrDeviceType=\"5\" AtrDeviceCount=\"10\" /><Device AtrDeviceType=\"7\" AtrDeviceCount=\"2\" /></Devices></root>";
            var licence = new BelriniaLisenseInfo(byDevice);
            Assert.True(licence.Loaded);
            Assert.Equal(BelriniaLicenseType.ByDeviceType, licence.Type);
            // A type with no entry, such as 6, counts 0.
            Assert.Equal(10, licence.GetCountDevice(5));
            Assert.Equal(0, licence.GetCountDevice(6));
            // A device-type licence grants IASKUE but not the lite version.
            Assert.True(licence.IASKUELicensed);
            Assert.False(licence.LiteVersionLicensed);
            // ToString gives back the licence text exactly as it was given.
            Assert.Equal(byDevice, licence.ToString());

            // A universal licence carries its count and feature flags as root attributes.
            var universal = new BelriniaLisenseInfo("<root LicenseType=\"Universal\" UniversalDeviceCount=\"25\" LiteVersion=\"true\" IASKUE=\"false\" TestAll=\"true\"><Devices /></root>");
            Assert.Equal(BelriniaLicenseType.Universal, universal.Type);
            Assert.Equal(25, universal.UniversalDeviceCount);
            Assert.True(universal.LiteVersionLicensed);
            Assert.False(universal.IASKUELicensed);
            Assert.True(universal.TestAllLicensed);
            // Under a universal licence, a per-type lookup counts 0.
            Assert.Equal(0, universal.GetCountDevice(5));

            // Two refused texts: one is not XML, and in the other the second Device entry is
            // rejected.
            foreach (var broken in new[] { "not a licence", "<root><Devices><Device AtrDeviceType=\"12\" AtrDeviceCount=\"4\" /><Device AtrDeviceType=\"300\" AtrDeviceCount=\"1\" /></Devices></root>" })
            {
                // A refused text grants nothing, not even the entries read before the fault.
                var demo = new BelriniaLisenseInfo(broken);
                // A refused text falls back to Demo and leaves Loaded false.
                Assert.Equal(BelriniaLicenseType.Demo, demo.Type);
                Assert.False(demo.Loaded);
                Assert.Equal(0, demo.GetCountDevice(12));
            }
            // A licence made with no text is Demo.
            Assert.Equal(BelriniaLicenseType.Demo, new BelriniaLisenseInfo().Type);
        }
    }
}
