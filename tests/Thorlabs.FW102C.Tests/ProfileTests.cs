/*
 * Checks the profile file, the CSV import and localization. A profile serialized with
 * XmlSerializer must carry the count as the Pcount attribute, filter names and positions as
 * PositionName and PositionID elements, and delays as TimeDelay, and it must read back equal. A
 * CSV row must resolve to a filter already in the model's sequence list. Every localization key
 * must have a text that follows a language change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Thorlabs.FW102C.Plugin.Localization;
using Thorlabs.FW102C.Plugin.Model;
using Thorlabs.FW102C.Plugin.Model.Base;
using Thorlabs.FW102C.Shared.Localization;
using Xunit;

namespace Thorlabs.FW102C.Tests
{
    public class ProfileTests
    {
        [Fact]
        public void TheProfileFileKeepsCountModesNamesAndDelays()
        {
            var red = new FW102CFilterConfigMode("Red", 1);
            var blue = new FW102CFilterConfigMode("Blue", 2);
            var profile = new FW102CProfileModel
            {
                PCount = 6,
                SpeedMode = "HighSpeed",
                TriggerMode = "Output",
                SensorMode = "TurnOn",
                FilterPosition = 2,
                PositionDefined = new List<FW102CFilterConfigMode> { red, blue },
                SequenceDefined = new List<FW102CSequenceModel> { new FW102CSequenceModel(blue) { DelayTime = 7 } },
            };
            var serializer = new XmlSerializer(typeof(FW102CProfileModel));
            var file = new StringWriter();
            serializer.Serialize(file, profile);

            var xml = XElement.Parse(file.ToString());
            Assert.Equal("6", (string)xml.Attribute("Pcount"));
            Assert.Equal(new[] { "Red", "Blue" }, xml.Descendants("PositionName").Select(e => e.Value));
            Assert.Equal(new[] { "1", "2" }, xml.Descendants("PositionID").Select(e => e.Value));
            Assert.Equal("7", xml.Descendants("TimeDelay").Single().Value);

            var read = (FW102CProfileModel)serializer.Deserialize(new StringReader(file.ToString()));
            Assert.Equal(6, read.PCount);
            Assert.Equal(new[] { "HighSpeed", "Output", "TurnOn" }, new[] { read.SpeedMode, read.TriggerMode, read.SensorMode });
            Assert.Equal(2, read.FilterPosition);
            Assert.Equal(new[] { "Red:1", "Blue:2" }, read.PositionDefined.Select(f => f.FilterName + ":" + f.Position));
            // The step is built from the blue filter, so after the round trip its position is the
            // filter's position, 2, and its delay is still 7.
            Assert.Equal(2, read.SequenceDefined.Single().Position);
            Assert.Equal(7, read.SequenceDefined.Single().DelayTime);

            // Cancelling an entry that was only deserialized restores its read name, so
            // deserializing alone leaves a saved copy to cancel back to.
            var readName = read.PositionDefined[0];
            readName.FilterName = "Green";
            readName.SaveCancelConfig(false);
            Assert.Equal("Red", readName.FilterName);
        }

        [Fact]
        public void AnExportedCsvRowGivesTheStepForItsPosition()
        {
            // FiltersForSequence belongs to the shared FW102CModel.Instance, so the test clears it
            // first and empties it again at the end.
            var filters = FW102CModel.Instance.FiltersForSequence;
            filters.Clear();
            var green = new FW102CFilterConfigMode("Green", 3);
            filters.Add(new FW102CFilterConfigMode("Red", 1));
            filters.Add(green);

            // The fields are index, name, position and delay, with a trailing carriage return from
            // a Windows line ending; the step's Filter is the same object as the listed green
            // filter, not a copy.
            var step = FW102CSequenceModel.FromCsv("2,Green,3,5\r");
            Assert.Same(green, step.Filter);
            Assert.Equal(3, step.Position);
            Assert.Equal(5, step.DelayTime);

            // A row for a filter that is not in the list, here Blue at position 4, throws.
            Assert.ThrowsAny<Exception>(() => FW102CSequenceModel.FromCsv("1,Blue,4,5\r"));
            filters.Clear();
        }
    }

    public class LocalizationTests
    {
        [Fact]
        public void EveryKeyHasATextThatFollowsALanguageChange()
        {
            var service = PluginLocalizationService.GetInstance();
            foreach (PluginLocalziationKey key in Enum.GetValues(typeof(PluginLocalziationKey)))
            {
                Assert.NotNull(service.GetLocalizationString(key));
            }

            int changes = 0;
            service.LanguageChanged += (sender, e) => changes++;
            var manager = LocalizationManager.GetInstance();
            // The service is added twice, yet the count below stays at 1 per language change, so
            // the manager keeps no duplicate listener.
            manager.AddListener(service);
            manager.AddListener(service);
            // The manager is a process-wide instance, so the starting language is restored in
            // finally even if an assertion fails.
            var language = manager.CurrentLanguage;
            try
            {
                manager.SetLanguage("de-DE");
                Assert.Equal("de-DE", manager.CurrentLanguage);
                Assert.Equal(1, changes);
                Assert.Equal("Apply to all", service.GetLocalizationString(PluginLocalziationKey.ApplyToAll));
                // The key type's TypeConverter turns a key into its localized text but parses the
                // plain enum name back, so keys held in data display as text and still round-trip
                // by name.
                var keyHeldInData = TypeDescriptor.GetConverter(typeof(PluginLocalziationKey));
                Assert.Equal("Apply to all", keyHeldInData.ConvertToString(PluginLocalziationKey.ApplyToAll));
                Assert.Equal(PluginLocalziationKey.ApplyToAll, keyHeldInData.ConvertFromString("ApplyToAll"));
            }
            finally
            {
                manager.SetLanguage(language);
            }
        }
    }
}
