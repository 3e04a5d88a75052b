/*
 * Exercises XmlFileSerializer on struct records, saving and loading both directly and through
 * Begin/End pairs, in a fresh temporary folder for each test. The constructor creates the folder
 * and Dispose deletes it with everything in it, so no file written by one test is seen by another.
 */
using System;
using System.IO;
using OBTANOR.XNA.IO;
using Xunit;

namespace MiniGolf.Tests
{
    public class XmlFileSerializerTests : IDisposable
    {
        // Shaped like the game's saved records: a public struct of public fields.
        public struct SavedRecord
        {
            public int Score;
            public string Name;
            public float[] StageTimes;
        }

        /// <summary>
        /// The Guid in N format is 32 hex digits without hyphens, so each test's folder name is
        /// unique and safe to use in a path.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "xml_serializer_tests_" + Guid.NewGuid().ToString("N"));

        public XmlFileSerializerTests()
        {
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        private static void AssertSame(SavedRecord expected, SavedRecord actual)
        {
            Assert.Equal(expected.Score, actual.Score);
            Assert.Equal(expected.Name, actual.Name);
            // Arrays are compared element by element, so two equal lists of times pass even when
            // they are different objects.
            Assert.Equal(expected.StageTimes, actual.StageTimes);
        }

        [Fact]
        public void SavingOverAnOlderFileThenLoadingGivesBackTheLatestData()
        {
            XmlFileSerializer<SavedRecord> serializer = new XmlFileSerializer<SavedRecord>(Path.Combine(m_folder, "save.xml"));
            // Twelve stage times and a long name make the first file clearly longer than the
            // second.
            SavedRecord older = new SavedRecord { Score = 123456, Name = "a much longer older name", StageTimes = new float[12] };
            SavedRecord latest = new SavedRecord { Score = 7, Name = "Bo", StageTimes = new[] { 1.5f, 2.25f } };

            // The shorter record must replace the longer file entirely, not leave its tail behind.
            serializer.Serialize(older);
            serializer.Serialize(latest);

            AssertSame(latest, serializer.Deserialize());
        }

        [Fact]
        public void BackgroundSaveAndLoadGiveBackTheSavedData()
        {
            XmlFileSerializer<SavedRecord> serializer = new XmlFileSerializer<SavedRecord>(Path.Combine(m_folder, "options.xml"));
            SavedRecord saved = new SavedRecord { Score = 42, Name = "options", StageTimes = new[] { 0.5f } };

            serializer.EndSerialize(serializer.BeginSerialize(saved));
            SavedRecord loaded = serializer.EndDeserialize(serializer.BeginDeserialize());

            AssertSame(saved, loaded);
        }

        [Fact]
        public void BackgroundSaveThatCannotWriteTheFileThrowsAtItsEnd()
        {
            string path = Path.Combine(m_folder, "taken.xml");
            // A directory at the file's own path keeps the serializer from writing a file there.
            Directory.CreateDirectory(path);
            XmlFileSerializer<SavedRecord> serializer = new XmlFileSerializer<SavedRecord>(path);

            // ThrowsAny accepts any exception type, since only the failure at EndSerialize matters
            // here, not its kind.
            Assert.ThrowsAny<Exception>(() => serializer.EndSerialize(serializer.BeginSerialize(new SavedRecord())));
            // The failure is not kept for the next save.
            serializer.Filename = Path.Combine(m_folder, "free.xml");
            // This save to a writable path must complete without rethrowing the earlier failure.
            serializer.EndSerialize(serializer.BeginSerialize(new SavedRecord()));
        }

        [Fact]
        public void BackgroundLoadOfAMissingFileGivesTheDefaultWithoutThrowing()
        {
            XmlFileSerializer<SavedRecord> serializer = new XmlFileSerializer<SavedRecord>(Path.Combine(m_folder, "missing.xml"));

            SavedRecord loaded = serializer.EndDeserialize(serializer.BeginDeserialize());

            // The default record has a Score of 0 and null Name and StageTimes.
            AssertSame(default(SavedRecord), loaded);
        }
    }
}
