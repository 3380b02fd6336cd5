/*
 * Runs the recording-effect, MagicVoice2 and AiMagicVoice code against the capture endpoint of
 * TestEnvironment, started in the constructor. The magic-voice cases build a temporary work
 * folder: a pretrain_target subfolder with an optional TargetVoices.json and empty voice files.
 * They write its path to the RvcWorkFolder value under TestEnvironment.RvcSubKey, and some also
 * write PitchEstAll. xUnit disposes the instance after each test, and Dispose then deletes the
 * listed registry values and the folder, so no test inherits another's setup. Expected pitches and
 * error codes are fixed only by the assertions.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json;
using TordaVan.Driver;
using TordaVan.EffectControls.MagicVoice2;
using TordaVan.EffectControls.RecordingEffect;
using TordaVan.Helpers;
using Xunit;

namespace TordaVan.Tests
{
    public class EffectLogicTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID in "N" form (32 hex digits, no hyphens) gives each test instance its own
        /// folder name. The folder itself exists only once CreateWorkFolder has run.
        /// </summary>
        private readonly string workFolder = Path.Combine(Path.GetTempPath(), "rvc-" + Guid.NewGuid().ToString("N"));

        public EffectLogicTests()
        {
            TestEnvironment.Start();
        }

        public void Dispose()
        {
            // OpenSubKey with writable true returns null when the key is absent, so key?. skips
            // the deletes. DeleteValue with false does not throw for a value that is missing.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(TestEnvironment.RvcSubKey, true))
            {
                foreach (string name in new[] { "RvcWorkFolder", "PitchEstAll", "PitchEstResult", "TargetVoiceIndex", "SpeakerGender", "Pitch" })
                {
                    key?.DeleteValue(name, false);
                }
            }
            // Tests that never call CreateWorkFolder leave no folder, hence the check. The
            // recursive delete also removes the json and the voice files.
            if (Directory.Exists(workFolder)) Directory.Delete(workFolder, true);
        }

        /// <summary>
        /// A work folder whose TargetVoices.json lists targets t0, t1, ... (even Male, odd Female)
        /// with the first voiceFiles voice files present; targets 0 writes no json.
        /// </summary>
        private void CreateWorkFolder(int targets, int voiceFiles)
        {
            // The subfolder is created even for targets 0, so the no-json error case still finds
            // pretrain_target.
            string folder = Path.Combine(workFolder, "pretrain_target");
            Directory.CreateDirectory(folder);
            if (targets > 0)
            {
                var root = new Root
                {
                    TargetVoices = Enumerable.Range(0, targets).Select(i => new TargetVoice
                    {
                        friendlyName = "Voice " + i,
                        fileName = "voice" + i + ".pth",
                        targetName = "t" + i,
                        gender = i % 2 == 0 ? "Male" : "Female"
                    }).ToList()
                };
                File.WriteAllText(Path.Combine(folder, "TargetVoices.json"), JsonConvert.SerializeObject(root));
            }
            for (int i = 0; i < voiceFiles; i++)
            {
                File.WriteAllText(Path.Combine(folder, "voice" + i + ".pth"), "");
            }
            // Written last, after the folder contents exist.
            ToolsHelper.SetRegistryDataInt(TestEnvironment.RvcSubKey, "RvcWorkFolder", workFolder);
        }

        [Fact]
        public void RecordingModeTurnsOnOnlyItsProperty()
        {
            // The rows run in order on one handler and give, for each mode, the expected
            // Compressor, LDR and AI_NR_Enable values. Each row also checks that the previous
            // mode's property went back to 0. For example, the LDR row expects Compressor at 0
            // right after the Compressor row set it to 1.
            var handler = new RecordingEffectHandler(TestEnvironment.Capture);
            var expected = new[]
            {
                (RecordingEffectMode.Compressor, 1, 0, 0),
                (RecordingEffectMode.LDR, 0, 1, 0),
                (RecordingEffectMode.AINR, 0, 0, 1),
                (RecordingEffectMode.None, 0, 0, 0),
            };
            foreach (var (mode, compressor, ldr, ainr) in expected)
            {
                handler.SetMode(mode);
                Assert.Equal((compressor, ldr, ainr), (TestEnvironment.Get(TestEnvironment.Capture, "Compressor"),
                    TestEnvironment.Get(TestEnvironment.Capture, "LDR"), TestEnvironment.Get(TestEnvironment.Capture, "AI_NR_Enable")));
                // IsEnabled must be true for every mode except None.
                Assert.Equal(mode != RecordingEffectMode.None, handler.IsEnabled());
            }
        }

        [Fact]
        public void TargetSetIsTargetReadBack()
        {
            var handler = new MagicVoice2Handler(TestEnvironment.Capture);

            handler.SetTarget(MagicVoice2Target.Cartoon);

            Assert.Equal(MagicVoice2Target.Cartoon, handler.GetTarget());
        }

        [Fact]
        public void DefaultPitchComesFromPitchEstimation()
        {
            CreateWorkFolder(4, 4);
            // The value alternates target names and numbers for t0 to t3. With it present,
            // arguments 1 and 0 are expected to give -2.0, while the number next to t1 is -20.
            ToolsHelper.SetRegistryDataInt(TestEnvironment.RvcSubKey, "PitchEstAll", "t0,35,t1,-20,t2,0,t3,12");

            Assert.Equal(-2.0, new AiMagicVoice(TestEnvironment.Capture).GetDefaultPitchValue(1, 0));
        }

        [Fact]
        public void DefaultPitchWithoutEstimationFollowsGenders()
        {
            // No PitchEstAll is written here, and Dispose removed any earlier value. With no
            // estimation data, arguments (1, 1) must give 8.0 and (0, 0) must give -8.0.
            CreateWorkFolder(4, 4);
            var magicVoice = new AiMagicVoice(TestEnvironment.Capture);

            Assert.Equal(8.0, magicVoice.GetDefaultPitchValue(1, 1));
            Assert.Equal(-8.0, magicVoice.GetDefaultPitchValue(0, 0));
        }

        [Fact]
        public void EstimationWithoutResultSetsTheGenderDefaultPitchOfTheTarget()
        {
            CreateWorkFolder(4, 4);
            ToolsHelper.SetRegistryDataInt(TestEnvironment.RvcSubKey, "PitchEstAll", "t0,35,t1,-20,t2,0,t3,12");
            var handler = new MagicVoice2Handler(TestEnvironment.Capture);
            handler.SetTarget(MagicVoice2Target.WomanAi);
            handler.SetSpeakerGender(1);

            // Any earlier result is cleared, then estimation is started and stopped without
            // producing one. The pitch is then set to the default for the current target and the
            // speaker gender.
            handler.ClearPitchEstimationResult();
            handler.StartPitchEstimation();
            handler.StopPitchEstimation();
            // & 0x7F keeps the low seven bits of the target's integer value as the first argument.
            handler.SetPitchValue(handler.GetDefaultPitchValue((int)handler.GetTarget() & 0x7F, handler.GetSpeakerGender()));
            handler.SetDebugModePropertyDefaultSetting();

            // PitchEstAll is set, yet 8.0 is expected, the same value the previous test gets for
            // speaker gender 1 with no estimation data.
            Assert.Equal(8.0, handler.GetPitch());
            Assert.Equal(0, TestEnvironment.Get(TestEnvironment.Capture, "AI_MagicVoice_DebugMode"));
        }

        [Fact]
        public void AiNrRecordingModeSetIsReadBackAndEchoCancellationTurnsNoiseReductionOff()
        {
            var handler = new MagicVoice2Handler(TestEnvironment.Capture);

            handler.SetAiNrRecordingMode(1);
            Assert.Equal(1, handler.GetAiNrRecordingMode());

            // Mode 2 is read back, and AI_NR_Enable on the endpoint must also end up 0.
            handler.SetAiNrRecordingMode(2);
            Assert.Equal(2, handler.GetAiNrRecordingMode());
            Assert.Equal(0, TestEnvironment.Get(TestEnvironment.Capture, "AI_NR_Enable"));
        }

        [Fact]
        public void DisablingMagicVoiceKeepsNoiseReductionOnlyForAnActiveRecordingMode()
        {
            var handler = new MagicVoice2Handler(TestEnvironment.Capture);
            // AINR mode is set on the endpoint and LastMode is set to AINR in iniRecordingEffect.
            // One enable and disable cycle must then leave AI_NR_Enable at 1.
            new RecordingEffectHandler(TestEnvironment.Capture).SetMode(RecordingEffectMode.AINR);
            DriverInstance.getInstance().iniRecordingEffect.WriteString("LastMode", "AINR");

            handler.SetEnable(true);
            handler.SetEnable(false);
            Assert.Equal(1, TestEnvironment.Get(TestEnvironment.Capture, "AI_NR_Enable"));

            // AI_NR_Enable is 1 after the first cycle, so the 0 expected below shows that LastMode
            // Off, not the endpoint's earlier value, decides the result.
            DriverInstance.getInstance().iniRecordingEffect.WriteString("LastMode", "Off");
            handler.SetEnable(true);
            handler.SetEnable(false);
            Assert.Equal(0, TestEnvironment.Get(TestEnvironment.Capture, "AI_NR_Enable"));
        }

        [Theory]
        [InlineData(0, 0, -991)]
        [InlineData(3, 3, -995)]
        [InlineData(4, 3, -992)]
        public void BrokenWorkFolderIsReported(int targets, int voiceFiles, int errorCode)
        {
            // Rows: targets 0 (no json) gives -991, three targets with all three files gives -995,
            // and four targets with only three files gives -992.
            CreateWorkFolder(targets, voiceFiles);

            Assert.Equal(errorCode, new AiMagicVoice(TestEnvironment.Capture).GetLastErrorCode());
        }
    }
}
