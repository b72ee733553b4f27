/*
 * Drives the recorder control through its JSON answers, where code 100 means success and msg
 * carries the status or the saved path. The main test records for 1.0 s, pauses for 0.7 s and
 * records another 0.5 s. It then saves and reads the WAV header, expecting one channel, 11025 Hz
 * and 8-bit samples. Finally it deletes the file through ClearRecord. The other tests show that
 * pausing while closed still answers 100, and that ClearRecord answers 600 and keeps a file whose
 * path lacks RecordTmp.
 */
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ActiveXLibrary.Tests
{
    public class ActiveXRecordTests
    {
        /// <summary>
        /// Takes a method group such as record.StartRecord, so calling a control method and parsing
        /// its JSON text happen in one step.
        /// </summary>
        private static JObject Call(Func<string> method)
        {
            return JObject.Parse(method());
        }

        [Fact]
        public void RecordPauseResumeSaveAndClear()
        {
            ActiveXRecord record = new ActiveXRecord();

            Assert.Equal(100, (int)Call(record.StartRecord)["code"]);
            Assert.Equal("Record", (string)Call(record.GetRecordStatus)["msg"]);
            Thread.Sleep(1000);
            Assert.Equal(100, (int)Call(record.PauseRecord)["code"]);
            Assert.Equal("Pause", (string)Call(record.GetRecordStatus)["msg"]);
            Thread.Sleep(700);
            Assert.Equal(100, (int)Call(record.ResumeRecord)["code"]);
            Assert.Equal("Record", (string)Call(record.GetRecordStatus)["msg"]);
            Thread.Sleep(500);

            JObject saved = Call(record.SaveRecord);
            Assert.Equal(100, (int)saved["code"]);
            string path = (string)saved["msg"];
            Assert.Contains("RecordTmp", path);
            Assert.True(File.Exists(path));
            Assert.Equal("Close", (string)Call(record.GetRecordStatus)["msg"]);

            byte[] wav = File.ReadAllBytes(path);
            // WAV header offsets: 0 is "RIFF", 8 is "WAVEfmt ", 22 is the channel count, 24 the
            // sample rate, 34 the bits per sample and 40 the data length.
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(wav, 0, 4));
            Assert.Equal("WAVEfmt ", System.Text.Encoding.ASCII.GetString(wav, 8, 8));
            Assert.Equal(1, BitConverter.ToInt16(wav, 22));
            Assert.Equal(11025, BitConverter.ToInt32(wav, 24));
            Assert.Equal(8, BitConverter.ToInt16(wav, 34));
            int dataLength = BitConverter.ToInt32(wav, 40);
            // With one 8-bit channel, one second is 11025 bytes. So 1.5 s of recording is about
            // 16537 bytes, and dividing by 11025 gives seconds. The data follows a bare 44-byte
            // header.
            Assert.Equal(wav.Length - 44, dataLength);
            // 录了1.5秒（暂停的0.7秒不算）
            Assert.InRange(dataLength / 11025.0, 1.4, 1.9);

            // ClearRecord is given exactly the path that SaveRecord returned.
            Assert.Equal(100, (int)JObject.Parse(record.ClearRecord(path))["code"]);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void PauseWhileClosedChangesNothing()
        {
            ActiveXRecord record = new ActiveXRecord();
            Assert.Equal(100, (int)Call(record.PauseRecord)["code"]);
            Assert.Equal("Close", (string)Call(record.GetRecordStatus)["msg"]);
        }

        [Fact]
        public void ClearRecordRefusesAFileOutsideRecordTmp()
        {
            // GetTempFileName creates a real file straight in the temp folder, so its path does
            // not contain RecordTmp.
            string outside = Path.GetTempFileName();
            try
            {
                JObject answer = JObject.Parse(new ActiveXRecord().ClearRecord(outside));
                Assert.Equal(600, (int)answer["code"]);
                Assert.True(File.Exists(outside));
            }
            finally
            {
                File.Delete(outside);
            }
        }
    }
}
