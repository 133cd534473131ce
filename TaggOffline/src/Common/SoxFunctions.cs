/*
 * Runs external command-line audio tools (sox, ffmpeg and mp3gain) on files, with one synchronous
 * call per operation. Each method builds an argument string from fixed options and quoted paths,
 * then starts the tool with no window and no redirected output. It then polls until the tool
 * exits, pumping Windows Forms messages while it waits. The class keeps no state of its own:
 * results are the files the tools write, apart from TrimAudio's bool and the value it stores in
 * Program.TrimDiffTot. Several methods also drop this application's own priority class to below
 * normal after starting the tool.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;


namespace TaggOffline.Common
{
    public class SoxFunctions
    {
        /// <summary>
        /// Writes a louder copy of InputFile to OutputFile using sox's vol effect: gain 2.5 applied
        /// as an amplitude factor, with 0.02 passed as the effect's final argument.
        /// </summary>
        public void IncreaseVolume(string InputFile,string OutputFile) 
        {
            Process objProcess = null;
            try
            {
                string FilterArgument = "vol 2.5 amplitude 0.02";
                objProcess = new Process();
                // A bare file name: because UseShellExecute is false, Windows finds it with its
                // usual executable search (application folder, current folder, system folders,
                // PATH).
                objProcess.StartInfo.FileName = "sox.exe";
                // Both paths are wrapped in double quotes so spaces in them survive, and the
                // effect follows the output path, where sox expects effects.
                objProcess.StartInfo.Arguments = " \"" + InputFile + "\" \"" + OutputFile + "\" " + FilterArgument;
                // No shell, no console window and no redirected streams, so nothing the tool
                // prints is read back by this code.
                objProcess.StartInfo.UseShellExecute = false;
                objProcess.EnableRaisingEvents = false;
                objProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                objProcess.StartInfo.CreateNoWindow = true;
                objProcess.StartInfo.RedirectStandardOutput = false;
                objProcess.StartInfo.RedirectStandardError = false;
                objProcess.Start();
                // This changes the priority of this application, not of the tool, and only after
                // the tool has started; nothing in this class sets it back.
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.BelowNormal;
                // Blocks the caller until the tool exits, checking every 10 ms. DoEvents lets
                // queued UI messages, including user input handlers, run during the wait, so other
                // code can execute before this method returns. Completion is judged only by the
                // process exiting; its exit code is not read.
                while (!objProcess.HasExited)
                {
                    Thread.Sleep(10);
                    Application.DoEvents();
                }
                objProcess.Close();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs also when Start or the wait throws, releasing the process handle; the catch
                // above only rethrows.
                if (objProcess != null)
                {
                    objProcess.Close();
                    objProcess.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs mp3gain on InputFile itself. No output path is given, so the tool changes that file
        /// in place; -r selects track-gain mode, and the options come before the file.
        /// </summary>
        public void ChangeMp3gain(string InputFile)
        {
            Process objProcess = null;
            try
            {
                objProcess = new Process();
                string FilterArgument = "-r /c";
                // There is no .exe suffix; Windows appends it when it searches for a bare name.
                objProcess.StartInfo.FileName = "mp3gain";
                objProcess.StartInfo.Arguments = FilterArgument + " \"" + InputFile + "\"";
                objProcess.StartInfo.UseShellExecute = false;
                objProcess.EnableRaisingEvents = false;
                objProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                objProcess.StartInfo.CreateNoWindow = true;
                objProcess.StartInfo.RedirectStandardOutput = false;
                objProcess.StartInfo.RedirectStandardError = false;
                objProcess.Start();
              
                while (!objProcess.HasExited)
                {
                    Thread.Sleep(10);
                    Application.DoEvents();
                }
                objProcess.Close();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (objProcess != null)
                {
                    objProcess.Close();
                    objProcess.Dispose();
                }
            }
        }

        /// <summary>
        /// Passes Arguments to sox unchanged, so the caller must supply the whole command line
        /// (inputs, output, any effects) with its own quoting. With several inputs and one output,
        /// sox's default combining mode is concatenation.
        /// </summary>
        public void Concatenate(string Arguments)
        {
            Process objProcess = null;
            try
            {
                objProcess = new Process();
                objProcess.StartInfo.FileName = "sox.exe";
                objProcess.StartInfo.Arguments = Arguments;
                objProcess.StartInfo.UseShellExecute = false;
                objProcess.EnableRaisingEvents = false;
                objProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                objProcess.StartInfo.CreateNoWindow = true;
                objProcess.StartInfo.RedirectStandardOutput = false;
                objProcess.StartInfo.RedirectStandardError = false;
                objProcess.Start();
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.BelowNormal; 
                while (!objProcess.HasExited)
                {
                    Thread.Sleep(10);
                    Application.DoEvents();
                }
                objProcess.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (objProcess != null)
                {
                    objProcess.Close();
                    objProcess.Dispose();
                }
            }
        }

        /// <summary>
        /// -v 0 quietens ffmpeg's log, -y overwrites an existing OutputFile without asking, and -i
        /// marks InputFile. -ab 128k sets the output audio bitrate to 128 kbit/s, and the output
        /// format follows OutputFile's extension.
        /// </summary>
        public void ConvertToMp3(string InputFile, string OutputFile)
        {
            Process objProcess = null;
            try
            {
                objProcess = new Process();
                string FilterArgument = "-v 0 -y -i";
                objProcess.StartInfo.FileName = "ffmpeg.exe";
                objProcess.StartInfo.Arguments = FilterArgument + " \"" + InputFile + "\" -ab 128k \"" + OutputFile + "\"";
                objProcess.StartInfo.UseShellExecute = false;
                objProcess.EnableRaisingEvents = false;
                objProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                objProcess.StartInfo.CreateNoWindow = true;
                objProcess.StartInfo.RedirectStandardOutput = false;
                objProcess.StartInfo.RedirectStandardError = false;
                objProcess.Start();
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.BelowNormal; 
                while (!objProcess.HasExited)
                {
                    Thread.Sleep(10);
                    Application.DoEvents();
                }
                objProcess.Close();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (objProcess != null)
                {
                    objProcess.Close();
                    objProcess.Dispose();
                }
            }
        }

        /// <summary>
        /// Same ffmpeg call as ConvertToMp3 but without a bitrate, so ffmpeg's defaults for
        /// OutputFile's extension decide the encoding.
        /// </summary>
        public void ConvertToWav(string InputFile, string OutputFile)
        {
            Process objProcess = null;
            try
            {
                objProcess = new Process();
                string FilterArgument = "-v 0 -y -i";
                objProcess.StartInfo.FileName = "ffmpeg.exe";
                objProcess.StartInfo.Arguments = FilterArgument + " \"" + InputFile + "\" \"" + OutputFile + "\"";
                objProcess.StartInfo.UseShellExecute = false;
                objProcess.EnableRaisingEvents = false;
                objProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                objProcess.StartInfo.CreateNoWindow = true;
                objProcess.StartInfo.RedirectStandardOutput = false;
                objProcess.StartInfo.RedirectStandardError = false;
                objProcess.Start();
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.BelowNormal; 
                while (!objProcess.HasExited)
                {
                    Thread.Sleep(10);
                    Application.DoEvents();
                }
                objProcess.Close();
                objProcess.Dispose();
            }
            catch (Exception)
            {
                objProcess.Close();
                objProcess.Dispose();
                throw;
            }
            finally
            {
                if (objProcess != null)
                {
                    objProcess.Close();
                    objProcess.Dispose();
                }
            }
        }

        /// <summary>
        /// -V raises sox's verbosity. -c 2 and -r 44100 sit just before OutputFile, so they apply
        /// to the output: a mono 22050 Hz input, for example, comes out as stereo at 44100 Hz.
        /// </summary>
        public void ConvertingSamplerate(string InputFile,string OutputFile)
        {
            Process objProcess = null;
            try
            {
                objProcess = new Process();
                string FilterArgument = "-V";
                objProcess.StartInfo.FileName = "sox.exe";
                objProcess.StartInfo.Arguments = FilterArgument + " \"" + InputFile + "\" -c 2 -r 44100  \"" + OutputFile + "\"";
                objProcess.StartInfo.UseShellExecute = false;
                objProcess.EnableRaisingEvents = false;
                objProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                objProcess.StartInfo.CreateNoWindow = true;
                objProcess.StartInfo.RedirectStandardOutput = false;
                objProcess.StartInfo.RedirectStandardError = false;
                objProcess.Start();
                while (!objProcess.HasExited)
                {
                    Thread.Sleep(10);
                    Application.DoEvents();
                }
                objProcess.Close();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (objProcess != null)
                {
                    objProcess.Close();
                    objProcess.Dispose();
                }
            }
        }

        /// <summary>
        /// -m switches sox from concatenating its inputs to mixing them, so both inputs play at the
        /// same time in OutputFile.
        /// </summary>
        public void Mix(string InputFile1, string InputFile2, string OutputFile)
        {
            Process objProcess = null;
            try
            {
                objProcess = new Process();
                string FilterArgument = "-m";
                objProcess.StartInfo.FileName = "sox.exe";
                objProcess.StartInfo.Arguments = FilterArgument + " \"" + InputFile1 + "\" \"" + InputFile2 + "\"  \"" + OutputFile + "\" ";
                objProcess.StartInfo.UseShellExecute = false;
                objProcess.EnableRaisingEvents = false;
                objProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                objProcess.StartInfo.CreateNoWindow = true;
                objProcess.StartInfo.RedirectStandardOutput = false;
                objProcess.StartInfo.RedirectStandardError = false;
                objProcess.Start();
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.BelowNormal; 
                while (!objProcess.HasExited)
                {
                    Thread.Sleep(10);
                    Application.DoEvents();
                }
                objProcess.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                objProcess.Close();
            }
        }

        /// <summary>
        /// Builds sox's pad effect as Length@Position; for example, Length 3 and Position 10 insert
        /// 3 seconds of silence 10 seconds into the audio. sox reads plain numbers as seconds, so
        /// these int parameters allow only whole seconds.
        /// </summary>
        public void PadSilence(string InputFile, string OutputFile,int Length,int Position)
        {
            Process objProcess = null;
            try
            {
                objProcess = new Process();
                string FilterArgument = "pad "+Length+"@"+Position;
                objProcess.StartInfo.FileName = "sox.exe";
                objProcess.StartInfo.Arguments = " \"" + InputFile + "\" \"" + OutputFile + "\" " + FilterArgument ;
                objProcess.StartInfo.UseShellExecute = false;
                objProcess.EnableRaisingEvents = false;
                objProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                objProcess.StartInfo.CreateNoWindow = true;
                objProcess.StartInfo.RedirectStandardOutput = false;
                objProcess.StartInfo.RedirectStandardError = false;
                objProcess.Start();
                while (!objProcess.HasExited)
                {
                    Thread.Sleep(10);
                    Application.DoEvents();
                }
                objProcess.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                objProcess.Close();
            }
        }

        /// <summary>
        /// Takes Length in milliseconds, rounds it to whole seconds and asks sox to keep that many
        /// seconds starting at Start. Returns false without running sox when the rounded length is
        /// under one second. Otherwise it records the rounding difference in Program.TrimDiffTot
        /// and returns true once sox exits.
        /// </summary>
        public bool TrimAudio(string InputFile, string OutputFile, int Start, int Length)
        {
            Process objProcess = null;
            try
            {
                Logger.Log("\n trim duration =" + Length);

                int LengthTrim = Length;
                // Math.Round on a decimal rounds halves to even: 2300 ms gives 2, 2700 gives 3,
                // 2500 gives 2 and 3500 gives 4.
                decimal trimLengthInSeconds = Convert.ToDecimal(Length * 0.001);
                Length = Convert.ToInt32(Math.Round(trimLengthInSeconds, 0));

                // Lengths up to 500 ms round to 0 (500 itself is a half and goes to the even 0),
                // so they return false and leave Program.TrimDiffTot untouched.
                if (Length < 1)
                {
                    return false;
                }

                else
                {
                    // Both branches work out to LengthTrim minus Length*1000, the milliseconds
                    // dropped (positive) or added (negative) by rounding: 2300 gives 300, 2700
                    // gives -300 and 2500 gives 500. The result replaces the previous value rather
                    // than adding to it.
                    if ((LengthTrim % 1000) < 500)
                        Program.TrimDiffTot = -(Length * 1000 - LengthTrim);
                    else
                        Program.TrimDiffTot = LengthTrim - Length * 1000;

                    Logger.Log("\nDuration of trimmed song =" + Length);
                    objProcess = new Process();
                    // Start goes in unconverted while Length is now in seconds, and sox reads both
                    // plain numbers as seconds.
                    string FilterArgument = "trim " + Start + " " + Length;
                    objProcess.StartInfo.FileName = "sox.exe";
                    objProcess.StartInfo.Arguments = " \"" + InputFile + "\" \"" + OutputFile + "\" " + FilterArgument;
                    objProcess.StartInfo.UseShellExecute = false;
                    objProcess.EnableRaisingEvents = false;
                    objProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    objProcess.StartInfo.CreateNoWindow = true;
                    objProcess.StartInfo.RedirectStandardOutput = false;
                    objProcess.StartInfo.RedirectStandardError = false;
                    objProcess.Start();
                    while (!objProcess.HasExited)
                    {
                        Thread.Sleep(10);
                        Application.DoEvents();
                    }
                    objProcess.Close();
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (objProcess != null)
                    objProcess.Close();
            }
        }
    }
}
