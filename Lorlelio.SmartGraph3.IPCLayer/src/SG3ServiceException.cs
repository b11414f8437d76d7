/*
 * Wraps a service failure in an exception whose constructor also acts on it. Each case logs the
 * inner exception. A TimeoutException stops there, while any other inner exception leads to
 * AppCntl shutdown, a translated no-connection message, closing the main window and process exit.
 */
using System;
using System.Reflection;
using Lorlelio.Tools.Logging;
using Lorlelio.SmartGraph3.BusinessLayer.AppGui.Settings.Implementation;
using System.Windows;
using Lorlelio.Tools.Translator;

namespace Lorlelio.SmartGraph3.IPCLayer.Implementation
{
    public class SG3ServiceException : Exception
     {
        public SG3ServiceException(string message, Exception inner_exception) : base(message, inner_exception)
        {
            // Only a timeout lets the constructor return, so the caller can still throw or catch
            // this exception.
            if (inner_exception is TimeoutException)
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): TIMEOUT - exception {0} ", new object[] { inner_exception.ToString() });
            }
            else
            {
                ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): SHUTTING DOWN - exception {0} ", new object[] { inner_exception.ToString() });
                AppCntl.Instance.ShutDown();
                // MessageBox.Show blocks until dismissed, so closing and exiting wait for the
                // user.
                MessageBox.Show(TransLator.TransLate("MSG_NO_CONNECTION_TO_SERVICE", "no connection to service/server"));
                try
                {
                    System.Windows.Application.Current.MainWindow.Close();
                }
                catch (Exception inner_exception_2)
                {
                    ErrorLog.WriteLog(MethodBase.GetCurrentMethod().DeclaringType + "." + MethodBase.GetCurrentMethod().Name + "(): *** exception *** trying to close app window :" + inner_exception_2.ToString());
                }
                // The process ends here, so nothing after this constructor runs.
                System.Environment.Exit(0);
            }
        }
    }
}
