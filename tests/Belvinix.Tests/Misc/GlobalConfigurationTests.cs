/*
 * Runs GlobalConfiguration through a round trip in the misc database. Defaults are restored,
 * changed in memory, saved, dropped from the cache and loaded into a fresh instance, which is
 * compared field by field. IsDirty is checked at every step: true after edits, false after saving
 * and after loading. The test ends on defaults again, so other tests see a barcode length of 8.
 */
using System.Linq;
using Belvinix.Common.Misc;
using DashConfigItem = Belvinix.Common.Misc.ControlCommunication.DashConfigItem;
using SkiModule = Belvinix.Common.Misc.ControlCommunication.SkiModule;
using BLToolkit.EditableObjects;
using Xunit;
using Config = Belvinix.Common.Misc.Configuration<Belvinix.Common.Misc.GlobalConfiguration, Belvinix.Common.Misc.EmptyConfig>;

namespace Belvinix.Tests.Misc
{
    [Collection("Misc")]
    public class GlobalConfigurationTests
    {
        public GlobalConfigurationTests()
        {
            MiscDb.Init();
        }

        [Fact]
        public void GlobalConfigurationIsSavedToAndLoadedFromTheTable()
        {
            Config.ToDefaultsGlobal();
            var global = Config.Global;
            Assert.Equal(8, global.BarcodeLength);
            Assert.False(global.IsDirty);

            global.BarcodeLength = 13;
            global.PhotoPath = "/srv/photos";
            // The item is created through EditableObject, and adding it to DashboardConfig is
            // enough to mark the configuration dirty.
            var item = EditableObject<DashConfigItem>.CreateInstance();
            item.Module = SkiModule.DASH_EXTPOS;
            item.Host = "KASSA1";
            global.DashboardConfig.Add(item);
            Assert.True(global.IsDirty);
            Config.SaveGlobal();
            Assert.False(global.IsDirty);

            Config.ResetGlobal();
            var loaded = GlobalConfiguration.Global;
            Assert.NotSame(global, loaded);
            Assert.Equal(13, loaded.BarcodeLength);
            Assert.Equal("/srv/photos", loaded.PhotoPath);
            // The lookup uses module FarCards and the lower-case host kassa1. It must still return
            // an item with port 43210, although only DASH_EXTPOS and KASSA1 were set here.
            Assert.Equal(43210, loaded.GetDashConfigItem(SkiModule.FarCards, "kassa1").Port);
            Assert.NotEmpty(loaded.PassMessages.Messages);
            Assert.False(loaded.IsDirty);

            Config.ToDefaultsGlobal();
            Assert.Equal(8, Config.Global.BarcodeLength);
        }
    }
}
