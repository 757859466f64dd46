/*
 * Answers three message types with dialogs: warnings, yes/no questions, and file open or save
 * dialogs. Each dialog runs inside Dispatcher.Invoke, which blocks the sending thread until the
 * dialog closes. Because of that, the sender gets its answer synchronously. The answer callback
 * then runs on the sender's thread, outside the dispatcher.
 */
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;

namespace IndoorPositioningSystem.ViewModels
{
    /// <summary>
    /// Shows the dialogs that the view models ask for, each on the UI thread.
    /// </summary>
    public class MessageHandler
    {
        public MessageHandler()
        {
            Messenger.Default.Register<ShowWarningParam>(this, ShowWarning);
            Messenger.Default.Register<YesNoQueryMessageParam>(this, AskYesNo);
            Messenger.Default.Register<FileBrowseMessageParam>(this, BrowseForFile);
        }

        private void ShowWarning(ShowWarningParam param)
        {
            Application.Current.Dispatcher.Invoke(() =>
                MessageBox.Show(param.Message, Application.Current.MainWindow?.Title, MessageBoxButton.OK, MessageBoxImage.Warning));
        }

        private void AskYesNo(YesNoQueryMessageParam param)
        {
            // Only a Yes result gives true; every other result gives false.
            bool yes = Application.Current.Dispatcher.Invoke(() =>
                MessageBox.Show(param.Question, Application.Current.MainWindow?.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes);
            param.OnAnswer(yes);
        }

        private void BrowseForFile(FileBrowseMessageParam param)
        {
            string fileName = Application.Current.Dispatcher.Invoke(() =>
            {
                // ShowDialog returns a nullable bool; only true counts, so cancelling yields null
                // and the callback below is skipped.
                FileDialog dialog = param.ShowSaveDialog ? new SaveFileDialog() : (FileDialog)new OpenFileDialog();
                dialog.InitialDirectory = param.InitialFolder;
                dialog.Filter = param.Filter;
                return dialog.ShowDialog() == true ? dialog.FileName : null;
            });

            if (fileName != null)
                param.OnFileSelected(fileName);
        }
    }
}
