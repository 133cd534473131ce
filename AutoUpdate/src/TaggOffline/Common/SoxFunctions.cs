/*
 * Drives the sox and ffmpeg command-line tools to join, convert, mix, pad and trim audio files.
 * Each method starts the tool as a hidden child process without the shell, so the executable is
 * found by the usual process search rather than a fixed path. Each builds one argument string with
 * file paths wrapped in double quotes. Standard output is read to the end before the method goes
 * on, which keeps the call blocking until the tool closes that stream. Only the two ffmpeg methods
 * wait for exit and turn a nonzero exit code into an exception.
 */
using System;
using System.Diagnostics;

namespace TaggOffline.Common
{
    public class SoxFunctions
    {
        /// <summary>
        /// Arguments goes to sox.exe exactly as given, so the caller supplies all options and
        /// quotes any paths that contain spaces.
        /// </summary>
        public void Concatenate(string Arguments)
        {
            Process P = null;
            try
            {
                P = new Process();
                P.StartInfo.FileName = "sox.exe";
                P.StartInfo.Arguments = Arguments;
                P.StartInfo.UseShellExecute = false;
                P.EnableRaisingEvents = false;
                P.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                P.StartInfo.CreateNoWindow = true;
                P.StartInfo.RedirectStandardOutput = true;
                P.StartInfo.RedirectStandardError = true;
                P.Start();
                // Blocks until sox closes its standard output.
                String output = P.StandardOutput.ReadToEnd();
                P.Close();
            }

            catch (Exception ex)
            {
                throw ex;
            }

            finally
            {
                if (P != null)
                {
                    P.Close();
                    P.Dispose();
                }
            }

        }

        public void ConvertToMp3(string InputFile, string OutputFile)
        {
            Process P = null;
            try
            {
                P = new Process();
                // For ffmpeg, -v 0 silences logging, -y overwrites an existing output file and -i
                // names the input, giving for example -v 0 -y -i "in.wav" "out.mp3". The output
                // format follows the output file's extension.
                string FilterArgument = "-v 0 -y -i";
                P.StartInfo.FileName = "ffmpeg.exe";
                P.StartInfo.Arguments = FilterArgument + " \"" + InputFile + "\" \"" + OutputFile + "\"";
                P.StartInfo.UseShellExecute = false;
                P.EnableRaisingEvents = false;
                P.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                P.StartInfo.CreateNoWindow = true;
                P.StartInfo.RedirectStandardOutput = true;
                P.StartInfo.RedirectStandardError = true;
                P.Start();
                String output = P.StandardOutput.ReadToEnd();
                P.WaitForExit();
                // The exit code is read only after WaitForExit, and any nonzero value becomes an
                // exception naming it, which the catch rethrows unchanged.
                if (P.ExitCode != 0) throw new Exception("ffmpeg.exe exited with code " + P.ExitCode);
                P.Close();

            }



            catch (Exception)
            {

                throw;
            }

            finally
            {
                if (P != null)
                {
                    P.Close();
                    P.Dispose();
                }
            }

        }

        /// <summary>
        /// Runs the same ffmpeg command as ConvertToMp3. The result is a WAV file only when
        /// OutputFile's extension asks for one, since the arguments name no format.
        /// </summary>
        public void ConvertToWav(string InputFile, string OutputFile)
        {
            Process P = null;
            try
            {
                P = new Process();
                string FilterArgument = "-v 0 -y -i";
                P.StartInfo.FileName = "ffmpeg.exe";
                P.StartInfo.Arguments = FilterArgument + " \"" + InputFile + "\" \"" + OutputFile + "\"";
                P.StartInfo.UseShellExecute = false;
                P.EnableRaisingEvents = false;
                P.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                P.StartInfo.CreateNoWindow = true;
                P.StartInfo.RedirectStandardOutput = true;
                P.StartInfo.RedirectStandardError = true;
                P.Start();
                String output = P.StandardOutput.ReadToEnd();
                P.WaitForExit();
                if (P.ExitCode != 0) throw new Exception("ffmpeg.exe exited with code " + P.ExitCode);
                P.Close();
                P.Dispose();
            }

            catch
            {
                P.Close();
                P.Dispose();
                throw;
            }


            finally
            {
                if (P != null)
                {
                    P.Close();
                    P.Dispose();
                }
            }

        }

        public void ConvertingSamplerate(string InputFile, string OutputFile)
        {
            Process P = null;
            try
            {
                P = new Process();
                string FilterArgument = "-V";
                P.StartInfo.FileName = "sox.exe";
                // -V sets sox verbosity, and -c 2 placed before the output path applies to the
                // output, so the result has two channels. No rate option is given. Example: -V
                // "in.wav" -c 2  "out.wav".
                P.StartInfo.Arguments = FilterArgument + " \"" + InputFile + "\" -c 2  \"" + OutputFile + "\"";
                P.StartInfo.UseShellExecute = false;
                P.EnableRaisingEvents = false;
                P.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                P.StartInfo.CreateNoWindow = true;
                P.StartInfo.RedirectStandardOutput = true;
                P.StartInfo.RedirectStandardError = false;
                P.Start();
                String output = P.StandardOutput.ReadToEnd();
                P.Close();

            }

            catch (Exception)
            {
                throw;
            }

            finally
            {
                if (P != null)
                {
                    P.Close();
                    P.Dispose();
                }
            }

        }

        public void Mix(string InputFile1, string InputFile2, string OutputFile)
        {
            Process P = null;
            try
            {
                P = new Process();
                // -m makes sox mix the two inputs into one output file, e.g. -m "a.wav" "b.wav"
                // "mix.wav".
                string FilterArgument = "-m";

                P.StartInfo.FileName = "sox.exe";
                P.StartInfo.Arguments = FilterArgument + " \"" + InputFile1 + "\" \"" + InputFile2 + "\"  \"" + OutputFile + "\" ";
                P.StartInfo.UseShellExecute = false;
                P.EnableRaisingEvents = false;
                P.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                P.StartInfo.CreateNoWindow = true;
                P.StartInfo.RedirectStandardOutput = true;
                P.StartInfo.RedirectStandardError = true;
                P.Start();
                String output = P.StandardOutput.ReadToEnd();
                P.Close();
            }

            catch (Exception ex)
            {
                throw ex;
            }

            finally
            {
                P.Close();

            }

        }

        public void PadSilence(string InputFile, string OutputFile, int Length, int Position)
        {
            Process P = null;
            try
            {
                P = new Process();
                // sox's pad effect reads the first number as seconds of silence added at the start
                // and the second as seconds added at the end. So Length 2 and Position 3 give "pad
                // 2 3": two seconds before the audio and three after, and Position does not act as
                // an offset.
                string FilterArgument = "pad " + Length + " " + Position;

                P.StartInfo.FileName = "sox.exe";
                P.StartInfo.Arguments = " \"" + InputFile + "\" \"" + OutputFile + "\" " + FilterArgument;
                P.StartInfo.UseShellExecute = false;
                P.EnableRaisingEvents = false;
                P.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                P.StartInfo.CreateNoWindow = true;
                P.StartInfo.RedirectStandardOutput = true;
                P.StartInfo.RedirectStandardError = true;
                P.Start();
                String output = P.StandardOutput.ReadToEnd();
                P.Close();
            }

            catch (Exception ex)
            {
                throw ex;
            }

            finally
            {
                P.Close();

            }
        }

        public void TrimAudio(string InputFile, string OutputFile, int Start, int Length)
        {
            Process P = null;
            try
            {

                P = new Process();
                // Start is passed as whole seconds, while Length is taken in milliseconds and
                // turned into seconds. So Start 3 and Length 2500 give "trim 3 2.5", keeping 2.5
                // seconds from the 3-second mark. The invariant culture keeps the '.' decimal
                // point even where the system uses a comma.
                string FilterArgument = "trim " + Start + " " + (Length * 0.001).ToString(System.Globalization.CultureInfo.InvariantCulture);
                P.StartInfo.FileName = "sox.exe";
                P.StartInfo.Arguments = " \"" + InputFile + "\" \"" + OutputFile + "\" " + FilterArgument;
                P.StartInfo.UseShellExecute = false;
                P.EnableRaisingEvents = false;
                P.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                P.StartInfo.CreateNoWindow = true;
                P.StartInfo.RedirectStandardOutput = true;
                P.StartInfo.RedirectStandardError = true;
                P.Start();
                String output = P.StandardOutput.ReadToEnd();
                P.Close();
            }

            catch (Exception ex)
            {
                throw ex;
            }

            finally
            {
                P.Close();
            }
        }

        public void TrimAudioInSec(string InputFile, string OutputFile, int Start, int Length)
        {
            Process P = null;
            try
            {
                P = new Process();
                // Length is multiplied by 60 while Start is passed unchanged, so Start 10 and
                // Length 2 give "trim 10 120": 120 seconds of audio from the 10-second mark.
                string FilterArgument = "trim " + Start + " " + (Length * 60);
                P.StartInfo.FileName = "sox.exe";
                P.StartInfo.Arguments = " \"" + InputFile + "\" \"" + OutputFile + "\" " + FilterArgument;
                P.StartInfo.UseShellExecute = false;
                P.EnableRaisingEvents = false;
                P.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                P.StartInfo.CreateNoWindow = true;
                P.StartInfo.RedirectStandardOutput = true;
                P.StartInfo.RedirectStandardError = true;
                P.Start();
                String output = P.StandardOutput.ReadToEnd();
                P.Close();
            }

            catch (Exception ex)
            {
                throw ex;
            }

            finally
            {
                P.Close();
            }
        }
    }
}
