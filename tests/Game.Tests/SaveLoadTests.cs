/*
 * Checks that slot files round trip. SaveProgress writes gzip-compressed JsonUtility text, which
 * ReadSlot decompresses and parses, and LoadSaves reads it back into saveSlots. A slot file that
 * cannot be read must load as an empty slot that keeps its slot number, with exactly one error
 * logged.
 */
using System.IO;
using System.IO.Compression;
using Agents.Main;
using Agents.MainMenu;
using CALRIVAN.Serialization;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SaveLoadTests
    {
        private static string SlotPath(int slot) => SerializationManager.SaveDataPath(MainControl.Environment.Production, slot);

        /// <summary>
        /// Reads the slot file through a GZipStream, so the file must hold gzip data around the
        /// JSON text. Disposing the reader also closes the wrapped streams.
        /// </summary>
        private static string ReadSlot(int slot)
        {
            using var file = File.OpenRead(SlotPath(slot));
            using var reader = new StreamReader(new GZipStream(file, CompressionMode.Decompress));
            return reader.ReadToEnd();
        }

        [Fact]
        public void SaveProgressWritesTheSlotInJsonUtilityFormAndLoadSavesReadsItBack()
        {
            using var run = new GameRun();
            run.NewGame();
            var main = run.Main;
            main.SetProgressState("VARIABLE::test", "42");
            main.SaveProgress();
            // Saving shows a saving screen, so the file is read only after that screen has hidden.
            run.Until(() => !main.savingScreen.gameObject.activeSelf);
            var written = JsonUtility.FromJson<SaveData>(ReadSlot(0));
            Assert.True(written.started);
            Assert.Equal("intermission_1", written.currentIntermissionId);
            main.LoadSaves();
            Assert.True(main.saveSlots[0].started);
            Assert.Equal("42", main.saveSlots[0].progressStates["VARIABLE::test"]);
            // The reloaded slot must carry as many progress states as the live progress, not just
            // the one set here.
            Assert.Equal(main.currentProgress.progressStates.Count, main.saveSlots[0].progressStates.Count);
            Assert.False(main.saveSlots[1].started);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ACorruptSlotFileLoadsAsAnEmptySlot()
        {
            using var run = new GameRun();
            // Plain text rather than gzip data is written before Start, so the corrupt file is met
            // on the very first load.
            File.WriteAllText(SlotPath(1), "not a save");
            var main = run.Start();
            Assert.False(main.saveSlots[1].started);
            Assert.Equal(1, main.saveSlots[1].slot);
            Assert.True(((MainMenuControl)main.activeScreen).profileSlotsList[1].empty.gameObject.activeSelf);
            Assert.Single(Engine.Errors);
        }
    }
}
