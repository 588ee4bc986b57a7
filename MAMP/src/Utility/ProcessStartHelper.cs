using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using MAMP.Model;
using MAMP.Utility.ServiceHelper;

namespace MAMP.Utility
{
    /// <summary>
    /// Starts the bundle's programs, given as a base path, a path relative to it and arguments,
    /// and reports their process id, output or failure to the handlers.
    /// </summary>
    public static class ProcessStartHelper
    {
        private static Process CreateProcess(string basePath, string exe, string args, bool redirectOutput)
        {
            Process proc = new Process();
            proc.StartInfo.FileName = basePath + exe;
            proc.StartInfo.Arguments = args;
            proc.StartInfo.WorkingDirectory = basePath;
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.RedirectStandardOutput = redirectOutput;
            proc.StartInfo.RedirectStandardError = redirectOutput;
            SimpleLogger.Add2LogDirectly("Starting: " + proc.StartInfo.FileName + args);
            return proc;
        }

        /// <summary>
        /// Starts the program and hands its process id, or the exception, to the handlers.
        /// </summary>
        public static void DoShellExecuteCommandProcessIDErrorResultHandler(string basePath, string exe, string args, HandleRequestWithProcessID resultHandler, HandleErrorRequest errorHandler)
        {
            try
            {
                Process proc = CreateProcess(basePath, exe, args, false);
                proc.Start();
                if (resultHandler != null)
                    resultHandler(proc.Id);
            }
            catch (Exception ex)
            {
                if (errorHandler != null)
                    errorHandler(ex);
            }
        }

        /// <summary>
        /// Starts the program and calls the done handler when it ends with exit code 0, else the
        /// error handler.
        /// </summary>
        public static void DoShellExecuteCommandWithErrorHandler(string basePath, string exe, string args, HandleRequest doneHandler, HandleRequest errorHandler)
        {
            try
            {
                Process proc = CreateProcess(basePath, exe, args, false);
                proc.Start();
                proc.WaitForExit();
                if (proc.ExitCode == 0)
                {
                    if (doneHandler != null)
                        doneHandler();
                    return;
                }
                SimpleLogger.Add2LogDirectly("Process ended with exit code " + proc.ExitCode);
            }
            catch (Exception ex)
            {
                SimpleLogger.Add2LogDirectly(ex.Message);
            }
            if (errorHandler != null)
                errorHandler();
        }

        /// <summary>
        /// Starts the program, waits for it and returns what it wrote.
        /// </summary>
        public static string DoShellExecuteCommandWithResultNonThread(string basePath, string exe, string args)
        {
            try
            {
                Process proc = CreateProcess(basePath, exe, args, true);
                proc.Start();
                string result = proc.StandardOutput.ReadToEnd() + proc.StandardError.ReadToEnd();
                proc.WaitForExit();
                return result;
            }
            catch (Exception ex)
            {
                SimpleLogger.Add2LogDirectly(ex.Message);
            }
            return string.Empty;
        }

        /// <summary>
        /// Runs the program on its own thread, raising outputHandler with each line it writes as
        /// it comes, then resultHandler with the whole output; errorHandler gets the exception
        /// when it cannot start.
        /// </summary>
        public static void DoShellExecuteCommandErrorResultEventOutput(string basePath, string exe, string args, HandleRequestWithResult resultHandler, HandleErrorRequest errorHandler, EventHandler<ProcessEventArgs> outputHandler)
        {
            Thread t = new Thread(new ThreadStart(() =>
            {
                StringBuilder result = new StringBuilder();
                try
                {
                    Process proc = CreateProcess(basePath, exe, args, true);
                    DataReceivedEventHandler lineHandler = (object sender, DataReceivedEventArgs e) =>
                    {
                        if (e.Data == null)
                            return;
                        lock (result)
                        {
                            result.AppendLine(e.Data);
                        }
                        if (outputHandler != null)
                            outputHandler(proc, new ProcessEventArgs(e.Data));
                    };
                    proc.OutputDataReceived += lineHandler;
                    proc.ErrorDataReceived += lineHandler;
                    proc.Start();
                    proc.BeginOutputReadLine();
                    proc.BeginErrorReadLine();
                    proc.WaitForExit();
                }
                catch (Exception ex)
                {
                    if (errorHandler != null)
                        errorHandler(ex);
                    return;
                }
                if (resultHandler != null)
                    resultHandler(result.ToString());
            }));
            t.Start();
        }

        /// <summary>
        /// Starts the program and returns its process id at once, without waiting for it.
        /// </summary>
        public static int DoShellExecuteCommandErrorResultEventOutputBlockUIForSimpleNoWait(string basePath, string exe, string args, HandleRequestWithResult resultHandler, HandleErrorRequest errorHandler, EventHandler<ProcessEventArgs> outputHandler)
        {
            Process proc = CreateProcess(basePath, exe, args, false);
            proc.Start();
            return proc.Id;
        }
    }
}
