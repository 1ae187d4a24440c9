using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Win32;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Xml2Mr2
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds full paths, so the same file picked twice is added only once.
        /// </summary>
        ArrayList inputFiles = new ArrayList();
        string saveFolder = "";
        public MainWindow()
        {
            InitializeComponent();
        }

        private void SelectFile_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Multiselect = true;
            openFileDialog.Filter = "xml files (*.xml)|*.xml";

            if(openFileDialog.ShowDialog() == true)
            {
                foreach(string input in openFileDialog.FileNames)
                {
                    if(!inputFiles.Contains(Path.GetFullPath(input)))
                    {
                        FileList.Items.Add(Path.GetFullPath(input));
                        inputFiles.Add(Path.GetFullPath(input));
                    }
                }
            }
        }

        private void SaveFile_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderDialog = new FolderBrowserDialog();
            if(folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SaveFilePath.Text = folderDialog.SelectedPath;
                saveFolder = folderDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Runs off the UI thread. A fresh converter is made for each file. An exception stops the
        /// files that remain, and it surfaces at the await, where it is shown.
        /// </summary>
        Task AsyncProcess()
        {
            return Task.Run(() =>
            {
                foreach (string input in inputFiles)
                {
                    Xml2MrServices xml2Mr = new Xml2MrServices();
                    xml2Mr.Xml2Mr(input, saveFolder);
                }

                System.Windows.MessageBox.Show("mr2 ファイルへの変換が完了しました。");
            });
        }

        private async void Run_Click(object sender, EventArgs e)
        {
            if(inputFiles.Count == 0)
            {
                System.Windows.MessageBox.Show("変換対象のファイル(数値標高モデル 10m メッシュ xml ファイル)を指定してください。");
                return;
            }

            if(saveFolder == "")
            {
                System.Windows.MessageBox.Show("変換後の mr2 ファイルを保存するフォルダを指定してください。");
                return;
            }

            // The buttons are disabled so no second run starts and no file is added while
            // inputFiles is being enumerated.
            Run.IsEnabled = false;
            SelectFile.IsEnabled = false;
            Run.Content = "実行中";

            try
            {
                await AsyncProcess();

                // The selection and folder are cleared only after every file has been converted, so
                // the next run starts empty.
                FileList.Items.Clear();
                SaveFilePath.Text = "";
                inputFiles.Clear();
                saveFolder = "";
            }
            catch (Exception ex)
            {
                // A failed run keeps the selection and the folder, so it can be run again.
                System.Windows.MessageBox.Show("mr2 ファイルへの変換に失敗しました。" + Environment.NewLine + ex.Message);
            }

            Run.IsEnabled = true;
            SelectFile.IsEnabled = true;
            Run.Content = "実　行";
        }
    }
}
