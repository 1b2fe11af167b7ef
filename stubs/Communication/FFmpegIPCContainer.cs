// Stand-in for the render engine's IPC (IPCContainer): does the work of the two commands the timeline
// sends with ffmpeg (ffmpeg.exe beside the program if present, else "ffmpeg" from PATH).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using MovieMaker.Common.Utls;
using MovieMaker.Communication.ITF;
using MovieMaker.Infrastructure.Helpers;
using MovieMaker.Models.JsonModels;

namespace MovieMaker.Communication
{
    public class FFmpegIPCContainer : IPCContainer
    {
        private const int SAMPLE_RATE = 8000;

        public bool Start(EPort port)
        {
            return true;
        }

        public void Stop(EPort port)
        {
        }

        public CommandModel BuildCommand(MovieCommand command, object content, bool needReply)
        {
            return new CommandModel { Command = command, Content = content, NeedReply = needReply };
        }

        public string Send(EPort port, CommandModel command, int timeout)
        {
            bool result = false;
            try
            {
                if (port == EPort.Audio && command.Command == MovieCommand.GetPCM && command.Content is Property property)
                {
                    result = WritePcm(property, timeout);
                }
                else if (port == EPort.ENGINE && command.Command == MovieCommand.CREATE_SNAP_SHOT && command.Content is SnapPicContent snap)
                {
                    result = WriteSnapShot(snap, timeout);
                }
            }
            catch (Exception)
            {
                result = false;
            }
            return result.ToString();
        }

        /// <summary>
        /// Writes the peak amplitude (0-100) of each timeline frame of the file's audio, one a line.
        /// </summary>
        private static bool WritePcm(Property property, int timeout)
        {
            int samplesPerFrame = (int)Math.Round(SAMPLE_RATE * TimeConverter.ConverterToTime(1));
            var lines = new List<string>();
            using (Process process = ProccessUtil.StartFFmpeg($"-v error -nostdin -i \"{property.FileName}\" -vn -ac 1 -ar {SAMPLE_RATE} -f s16le -"))
            {
                Stream stream = process.StandardOutput.BaseStream;
                byte[] buffer = new byte[samplesPerFrame * 2];
                int count;
                while ((count = Fill(stream, buffer)) > 1)
                {
                    int peak = 0;
                    for (int i = 0; i + 1 < count; i += 2)
                    {
                        peak = Math.Max(peak, Math.Abs((int)BitConverter.ToInt16(buffer, i)));
                    }
                    lines.Add((peak * 100 / 32768).ToString());
                }
                process.WaitForExit(timeout);
            }
            if (lines.Count == 0)
            {
                return false;
            }
            File.WriteAllLines(property.OutFile, lines);
            return true;
        }

        /// <summary>
        /// Writes the frame at Position as an image to OutFile.
        /// </summary>
        private static bool WriteSnapShot(SnapPicContent snap, int timeout)
        {
            string seconds = TimeConverter.ConverterToTime(snap.Position).ToString(CultureInfo.InvariantCulture);
            using (Process process = ProccessUtil.StartFFmpeg($"-v error -nostdin -y -ss {seconds} -i \"{snap.FileName}\" -frames:v 1 \"{snap.OutFile}\""))
            {
                if (!process.WaitForExit(timeout))
                {
                    process.Kill();
                }
            }
            return File.Exists(snap.OutFile);
        }

        private static int Fill(Stream stream, byte[] buffer)
        {
            int count = 0;
            int read;
            while (count < buffer.Length && (read = stream.Read(buffer, count, buffer.Length - count)) > 0)
            {
                count += read;
            }
            return count;
        }
    }
}
