/*
 * Shows one borderless 300×160 progress window for a transfer, shared through a static instance
 * that is created on first use. Each public method runs its work through the application
 * dispatcher, gets the shared window again from Instance, and then updates the progress bar, the
 * percentage label, the result text or the close button. SetResultValue with a result code also
 * starts a background countdown. If the result still equals the waiting value when the countdown
 * ends, it writes "out time" and shows the close button. Closing the window by any path clears the
 * static field, so the next Instance call builds a fresh window.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using lib_sip_upgrade.Enum;

namespace PrivaLor.Update
{
	/// <summary>
	/// LoadingDialog.xaml 的交互逻辑
	/// </summary>
	public partial class LoadingDialog : Window
	{
        /// <summary>
        /// The shared window. It is null until Instance first runs, and null again after the window
        /// closes. Each method below reassigns it from Instance, so a call made after closing
        /// creates a new window that has not been shown.
        /// </summary>
        public static LoadingDialog loadingDialog;

        private static readonly Object objectLock = new Object();


        /// <summary>
        /// Double-checked lock. The outer null test skips locking once the window exists, and the
        /// inner test stops two threads that both saw null from creating two windows. The async
        /// methods below reach it only inside Dispatcher.InvokeAsync, so the window is built on the
        /// UI thread.
        /// </summary>
        public static LoadingDialog Instance
        {
            get
            {
                if (loadingDialog == null)
                {
                    lock (objectLock)
                    {
                        if (loadingDialog == null)
                        { 
                            loadingDialog = new LoadingDialog();
                            loadingDialog.Width = 300;
                            loadingDialog.Height = 160;
                            loadingDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            loadingDialog.WindowStyle = WindowStyle.None;
                            loadingDialog.ResizeMode = ResizeMode.NoResize;
                            loadingDialog.SipProgressBar.Value = 0;
                            loadingDialog.SipProgressBar.Minimum = 0;

                            // Clearing the field on Closed covers a close through the window
                            // itself as well as through LoadingClose and the close button, so
                            // Instance does not hand out a closed window.
                            loadingDialog.Closed += (s, e) =>
                            {
                                loadingDialog = null;
                            };
                        }
                    }
                }

                return loadingDialog;
            }
         }

        public LoadingDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Awaiting InvokeAsync lets a background caller wait until the window has actually been
        /// shown.
        /// </summary>
        public async Task ShowLoadingDialogAsync()
        {
            
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                loadingDialog = Instance;
                loadingDialog.Show();
            });
        }

        /// <summary>
        /// process is in the bar's units, not a percentage, because the label divides it by
        /// Maximum. With Maximum 100, process 37.5 shows "37.50%". With Maximum 2048, process 512
        /// shows "25.00%".
        /// </summary>
        public async Task SetProgressBarValue(double process)
        {
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                loadingDialog = Instance;
                loadingDialog.SipProgressBar.Value = process;
                loadingDialog.SipProgressBarLabel.Content =(process / loadingDialog.SipProgressBar.Maximum * 100).ToString("F2") + "%";
            });
        }

        /// <summary>
        /// Sets the message on the UI thread first, then starts or refreshes the timeout countdown
        /// from the calling thread. A later call with a result other than the waiting value lets a
        /// running countdown stop at its next one-second check.
        /// </summary>
        public async Task SetResultValue(string message,EnumTransferResult result, int outTime)
        {
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                loadingDialog = Instance;
                loadingDialog.SipResultTextBlock.Text = message;
            });
            OutTimeCloseLoading(result,outTime);
        }

        /// <summary>
        /// This overload takes no result code, so it starts no countdown and shows the close button
        /// at once.
        /// </summary>
        public async Task SetResultValue(string message)
        {
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                loadingDialog = Instance;
                loadingDialog.SipResultTextBlock.Text = message;
                SipCloseButton.Visibility = System.Windows.Visibility.Visible;
            });
        }

        public async Task LoadingClose()
        {
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                loadingDialog = Instance;
                loadingDialog.Close();
                loadingDialog = null;
            });
        }

        public async Task CloseButVisible()
        {
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                loadingDialog = Instance;
                SipCloseButton.Visibility = System.Windows.Visibility.Visible;
            });
        }

        private void SipCloseButton_Click(object sender, RoutedEventArgs e)
        {
            loadingDialog = Instance;
            loadingDialog.Close();
            loadingDialog = null;
        }

        /// <summary>
        /// State for the timeout countdown: the running task, the latest result code and the
        /// seconds left. The task reads transferResult and _outTime on every pass, so later calls
        /// change a running countdown in place.
        /// </summary>
        Task taskId = null;
        EnumTransferResult transferResult;
        int _outTime = 90;   //90s无相应 - 超时
        /// <summary>
        /// 读取超时
        /// </summary>
        private void OutTimeCloseLoading(EnumTransferResult result,int outTime)
        {

            Console.WriteLine($"超时时间1：{outTime}");
            _outTime = outTime;
                transferResult = result;
                // A countdown that is still running is reused, because it has already picked up
                // the new count and result set above. For example, a second call with outTime 30
                // restarts that countdown at 30 instead of starting a second task.
                if (taskId != null && !taskId.IsCompleted)
                {
                    return;
                }
                taskId = null ;
                taskId =  Task.Run( async() => {
                    // Counts down once per second on a thread-pool thread. With outTime 5 and no
                    // new result, the loop runs five times, about five seconds.
                    while (_outTime != 0 && transferResult == EnumTransferResult.TFTP_TRANSFER_WIATING)
                    {
                        Console.WriteLine($"out time：{_outTime}");
                        _outTime--;
                        System.Threading.Thread.Sleep(1000);
                    }
                    if(transferResult == EnumTransferResult.TFTP_TRANSFER_WIATING)
                    {
                        // "out time" appears only if the result is still waiting and this dialog
                        // is still open. The close button is also shown so the user can dismiss it.
                        await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                        {
                            if (loadingDialog == this)
                            {
                                SipResultTextBlock.Text = "out time";
                                SipCloseButton.Visibility = System.Windows.Visibility.Visible;
                            }
                        });
                    }

                });
        }
    }
}
