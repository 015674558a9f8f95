// Stands in for NReco.VideoConverter's FFMpegConverter, which runs its bundled ffmpeg.exe: this one hands
// on to the ffmpeg found on the PATH (Debian's ffmpeg package), or to the one FFMpegExeName names.
using System;
using System.Diagnostics;

namespace NReco.VideoConverter
{
    public class FFMpegConverter
    {
        public string FFMpegExeName { get; set; } = "ffmpeg";

        /// <summary>Converts inputFile into outputFile in outputFormat (an ffmpeg format name, e.g. "mp4").</summary>
        public void ConvertMedia(string inputFile, string outputFile, string outputFormat)
        {
            var info = new ProcessStartInfo(FFMpegExeName,
                string.Format("-y -loglevel error -i \"{0}\" -f {1} \"{2}\"", inputFile, outputFormat, outputFile))
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                CreateNoWindow = true,
            };
            using (var process = Process.Start(info))
            {
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEndAsync();
                string errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                output.Wait();
                if (process.ExitCode != 0)
                    throw new FFMpegException(process.ExitCode, errors);
            }
        }
    }

    public class FFMpegException : Exception
    {
        public int ErrorCode { get; private set; }

        public FFMpegException(int errCode, string message) : base(message)
        {
            ErrorCode = errCode;
        }
    }
}
