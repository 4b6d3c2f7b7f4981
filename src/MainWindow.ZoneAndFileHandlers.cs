/*
 * Handles the main window's zone-group thumbnails, scan and diagnose buttons, undo and redo, file
 * menu, input checkboxes and draw-mode toggles. A click on one of the sixteen thumbnails stores a
 * zero-based group number in editFsIndex and calls SetMainView. The scan, diagnose and read
 * buttons clear stopScan, set cmdMode, issue a read and call InitTools; setting stopScan asks a
 * running operation to stop. Save, Save As and New write the shared ps object to a GZip-compressed
 * BinaryFormatter file, and Open reads one back, checking its model number and offering to switch
 * device type. While isInitializing is true, the input checkbox handlers do nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;

using System.Windows.Ink;
using System.Timers;

using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;

using CaltaRix.Models;
using CaltaRix.Controls;
using CaltaRix.Utility;

using Microsoft.Win32;

namespace CaltaRix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Marks exactly one of the sixteen thumbnails as selected and puts the group number in the
        /// header text. index is zero-based and each branch sets the matching smallView to true and
        /// the other fifteen to false. An index outside 0..15 matches no branch, so the header text
        /// still changes but every Selected flag keeps its previous value.
        /// </summary>
        void UpdateSmallViewState(int index)
        {
            // The label shows index + 1, so index 0 reads as group 1 and index 15 as group 16.
            tbSeletedFieldSet.Text = "区域组" + (index + 1);

            // Each branch sets all sixteen flags, not just the new one, so the previously selected
            // thumbnail is cleared without tracking which one it was.
            if (index == 0)
            {
                smallView1.Selected = true;
                smallView2.Selected = false;
                smallView3.Selected = false;
                smallView4.Selected = false;
                smallView5.Selected = false;
                smallView6.Selected = false;
                smallView7.Selected = false;
                smallView8.Selected = false;
                smallView9.Selected = false;
                smallView10.Selected = false;
                smallView11.Selected = false;
                smallView12.Selected = false;
                smallView13.Selected = false;
                smallView14.Selected = false;
                smallView15.Selected = false;
                smallView16.Selected = false;
            }
            else if (index == 1)
            {
                smallView1.Selected = false;
                smallView2.Selected = true;
                smallView3.Selected = false;
                smallView4.Selected = false;
                smallView5.Selected = false;
                smallView6.Selected = false;
                smallView7.Selected = false;
                smallView8.Selected = false;
                smallView9.Selected = false;
                smallView10.Selected = false;
                smallView11.Selected = false;
                smallView12.Selected = false;
                smallView13.Selected = false;
                smallView14.Selected = false;
                smallView15.Selected = false;
                smallView16.Selected = false;
            }
            else if (index == 2)
            {
                smallView1.Selected = false;
                smallView2.Selected = false;
                smallView3.Selected = true;
                smallView4.Selected = false;
                smallView5.Selected = false;
                smallView6.Selected = false;
                smallView7.Selected = false;
                smallView8.Selected = false;
                smallView9.Selected = false;
                smallView10.Selected = false;
                smallView11.Selected = false;
                smallView12.Selected = false;
                smallView13.Selected = false;
                smallView14.Selected = false;
                smallView15.Selected = false;
                smallView16.Selected = false;
            }
            else if (index == 3)
            {
                smallView1.Selected = false;
                smallView2.Selected = false;
                smallView3.Selected = false;
                smallView4.Selected = true;
                smallView5.Selected = false;
                smallView6.Selected = false;
                smallView7.Selected = false;
                smallView8.Selected = false;
                smallView9.Selected = false;
                smallView10.Selected = false;
                smallView11.Selected = false;
                smallView12.Selected = false;
                smallView13.Selected = false;
                smallView14.Selected = false;
                smallView15.Selected = false;
                smallView16.Selected = false;
            }
            else if (index == 4)
            {
                smallView1.Selected = false;
                smallView2.Selected = false;
                smallView3.Selected = false;
                smallView4.Selected = false;
                smallView5.Selected = true;
                smallView6.Selected = false;
                smallView7.Selected = false;
                smallView8.Selected = false;
                smallView9.Selected = false;
                smallView10.Selected = false;
                smallView11.Selected = false;
                smallView12.Selected = false;
                smallView13.Selected = false;
                smallView14.Selected = false;
                smallView15.Selected = false;
                smallView16.Selected = false;
            }
            else if (index == 5)
            {
                smallView1.Selected = false;
                smallView2.Selected = false;
                smallView3.Selected = false;
                smallView4.Selected = false;
                smallView5.Selected = false;
                smallView6.Selected = true;
                smallView7.Selected = false;
                smallView8.Selected = false;
                smallView9.Selected = false;
                smallView10.Selected = false;
                smallView11.Selected = false;
                smallView12.Selected = false;
                smallView13.Selected = false;
                smallView14.Selected = false;
                smallView15.Selected = false;
                smallView16.Selected = false;
            }
            else if (index == 6)
            {
                smallView1.Selected = false;
                smallView2.Selected = false;
                smallView3.Selected = false;
                smallView4.Selected = false;
                smallView5.Selected = false;
                smallView6.Selected = false;
                smallView7.Selected = true;
                smallView8.Selected = false;
                smallView9.Selected = false;
                smallView10.Selected = false;
                smallView11.Selected = false;
                smallView12.Selected = false;
                smallView13.Selected = false;
                smallView14.Selected = false;
                smallView15.Selected = false;
                smallView16.Selected = false;
            }
            else if (index == 7)
            {
                smallView1.Selected = false;
                smallView2.Selected = false;
                smallView3.Selected = false;
                smallView4.Selected = false;
                smallView5.Selected = false;
                smallView6.Selected = false;
                smallView7.Selected = false;
                smallView8.Selected = true;
                smallView9.Selected = false;
                smallView10.Selected = false;
                smallView11.Selected = false;
                smallView12.Selected = false;
                smallView13.Selected = false;
                smallView14.Selected = false;
                smallView15.Selected = false;
                smallView16.Selected = false;
            }
            else if (index == 8)
            {
                smallView1.Selected = false;
                smallView2.Selected = false;
                smallView3.Selected = false;
                smallView4.Selected = false;
                smallView5.Selected = false;
                smallView6.Selected = false;
                smallView7.Selected = false;
                smallView8.Selected = false;
                smallView9.Selected = true;
                smallView10.Selected = false;
                smallView11.Selected = false;
                smallView12.Selected = false;
                smallView13.Selected = false;
                smallView14.Selected = false;
                smallView15.Selected = false;
                smallView16.Selected = false;
            }
            else if (index == 9)
            {
                smallView1.Selected = false;
                smallView2.Selected = false;
                smallView3.Selected = false;
                smallView4.Selected = false;
                smallView5.Selected = false;
                smallView6.Selected = false;
                smallView7.Selected = false;
                smallView8.Selected = false;
                smallView9.Selected = false;
                smallView10.Selected = true;
                smallView11.Selected = false;
                smallView12.Selected = false;
                smallView13.Selected = false;
                smallView14.Selected = false;
                smallView15.Selected = false;
                smallView16.Selected = false;
            }
            else if (index == 10)
            {
                smallView1.Selected = false;
                smallView2.Selected = false;
                smallView3.Selected = false;
                smallView4.Selected = false;
                smallView5.Selected = false;
                smallView6.Selected = false;
                smallView7.Selected = false;
                smallView8.Selected = false;
                smallView9.Selected = false;
                smallView10.Selected = false;
                smallView11.Selected = true;
                smallView12.Selected = false;
                smallView13.Selected = false;
                smallView14.Selected = false;
                smallView15.Selected = false;
                smallView16.Selected = false;
            }
            else if (index == 11)
            {
                smallView1.Selected = false;
                smallView2.Selected = false;
                smallView3.Selected = false;
                smallView4.Selected = false;
                smallView5.Selected = false;
                smallView6.Selected = false;
                smallView7.Selected = false;
                smallView8.Selected = false;
                smallView9.Selected = false;
                smallView10.Selected = false;
                smallView11.Selected = false;
                smallView12.Selected = true;
                smallView13.Selected = false;
                smallView14.Selected = false;
                smallView15.Selected = false;
                smallView16.Selected = false;
            }
            else if (index == 12)
            {
                smallView1.Selected = false;
                smallView2.Selected = false;
                smallView3.Selected = false;
                smallView4.Selected = false;
                smallView5.Selected = false;
                smallView6.Selected = false;
                smallView7.Selected = false;
                smallView8.Selected = false;
                smallView9.Selected = false;
                smallView10.Selected = false;
                smallView11.Selected = false;
                smallView12.Selected = false;
                smallView13.Selected = true;
                smallView14.Selected = false;
                smallView15.Selected = false;
                smallView16.Selected = false;
            }
            else if (index == 13)
            {
                smallView1.Selected = false;
                smallView2.Selected = false;
                smallView3.Selected = false;
                smallView4.Selected = false;
                smallView5.Selected = false;
                smallView6.Selected = false;
                smallView7.Selected = false;
                smallView8.Selected = false;
                smallView9.Selected = false;
                smallView10.Selected = false;
                smallView11.Selected = false;
                smallView12.Selected = false;
                smallView13.Selected = false;
                smallView14.Selected = true;
                smallView15.Selected = false;
                smallView16.Selected = false;
            }
            else if (index == 14)
            {
                smallView1.Selected = false;
                smallView2.Selected = false;
                smallView3.Selected = false;
                smallView4.Selected = false;
                smallView5.Selected = false;
                smallView6.Selected = false;
                smallView7.Selected = false;
                smallView8.Selected = false;
                smallView9.Selected = false;
                smallView10.Selected = false;
                smallView11.Selected = false;
                smallView12.Selected = false;
                smallView13.Selected = false;
                smallView14.Selected = false;
                smallView15.Selected = true;
                smallView16.Selected = false;
            }
            else if (index == 15)
            {
                // Last valid index: 15 selects smallView16, the sixteenth thumbnail.
                smallView1.Selected = false;
                smallView2.Selected = false;
                smallView3.Selected = false;
                smallView4.Selected = false;
                smallView5.Selected = false;
                smallView6.Selected = false;
                smallView7.Selected = false;
                smallView8.Selected = false;
                smallView9.Selected = false;
                smallView10.Selected = false;
                smallView11.Selected = false;
                smallView12.Selected = false;
                smallView13.Selected = false;
                smallView14.Selected = false;
                smallView15.Selected = false;
                smallView16.Selected = true;
            }
        }

        /// <summary>
        /// Each thumbnail handler maps smallViewN to editFsIndex N - 1, for example smallView1 to 0
        /// and smallView16 to 15. It then calls SetMainView so the main view follows the new index.
        /// The index must be stored before the call, since SetMainView runs after the field
        /// changes.
        /// </summary>
        private void smallView1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            editFsIndex = 0;
            SetMainView();
        }
        void smallView2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            editFsIndex = 1;
            SetMainView();
        }
        void smallView3_MouseDown(object sender, MouseButtonEventArgs e)
        {
            editFsIndex = 2;
            SetMainView();
        }
        void smallView4_MouseDown(object sender, MouseButtonEventArgs e)
        {
            editFsIndex = 3;
            SetMainView();
        }
        private void smallView5_MouseDown(object sender, MouseButtonEventArgs e)
        {
            editFsIndex = 4;
            SetMainView();
        }
        void smallView6_MouseDown(object sender, MouseButtonEventArgs e)
        {
            editFsIndex = 5;
            SetMainView();
        }
        void smallView7_MouseDown(object sender, MouseButtonEventArgs e)
        {
            editFsIndex = 6;
            SetMainView();
        }
        void smallView8_MouseDown(object sender, MouseButtonEventArgs e)
        {
            editFsIndex = 7;
            SetMainView();
        }
        void smallView9_MouseDown(object sender, MouseButtonEventArgs e)
        {
            editFsIndex = 8;
            SetMainView();
        }
        void smallView10_MouseDown(object sender, MouseButtonEventArgs e)
        {
            editFsIndex = 9;
            SetMainView();
        }
        void smallView11_MouseDown(object sender, MouseButtonEventArgs e)
        {
            editFsIndex = 10;
            SetMainView();
        }
        void smallView12_MouseDown(object sender, MouseButtonEventArgs e)
        {
            editFsIndex = 11;
            SetMainView();
        }
        void smallView13_MouseDown(object sender, MouseButtonEventArgs e)
        {
            editFsIndex = 12;
            SetMainView();
        }
        void smallView14_MouseDown(object sender, MouseButtonEventArgs e)
        {
            editFsIndex = 13;
            SetMainView();
        }
        private void smallView15_MouseDown(object sender, MouseButtonEventArgs e)
        {
            editFsIndex = 14;
            SetMainView();
        }
        private void smallView16_MouseDown(object sender, MouseButtonEventArgs e)
        {
            editFsIndex = 15;
            SetMainView();
        }
        

        /// <summary>
        /// The button caption decides the action. If it equals the start caption literal, a profile
        /// scan begins. Any other caption is treated as a scan in progress, and the click only sets
        /// stopScan.
        /// </summary>
        private void btnScanProfile_Click(object sender, RoutedEventArgs e)
        {
            if (btnScanProfile.Content.ToString() == "扫描轮廓")
            {
                // stopScan is cleared first, so a stop flag left over from a previous run does not
                // affect the new scan.
                stopScan = false;

                // Here the read is issued before cmdMode is set to 30, and InitTools runs last.
                // The diagnose handler sets its mode before its read.
                ReadScanProfile(0);
                cmdMode = 30;

                InitTools();
            }
            else
            {
                // This handler does not change the caption. The stop is only a flag for whatever
                // code watches stopScan.
                stopScan = true;
            }

        }

        private void btnClearProfile_Click(object sender, RoutedEventArgs e)
        {
            // Clears the scan points that zoneControl holds. The zone data in ps is not touched
            // here.
            zoneControl.ClearScanPoints();
        }

        /// <summary>
        /// Starts diagnosis without a caption check. Every click clears stopScan, sets cmdMode to
        /// 35, reads the configuration state and calls InitTools, in that order.
        /// </summary>
        private void btnStartDiagnose_Click(object sender, RoutedEventArgs e)
        {
            stopScan = false;

            cmdMode = 35;

            ReadCfgState();

            InitTools();
        }

        private void btnStopDiagnose_Click(object sender, RoutedEventArgs e)
        {
            // Stopping diagnosis only raises stopScan. cmdMode keeps whatever value it had.
            stopScan = true;
        }

        /// <summary>
        /// SelectionChanged also fires when the selection is cleared, so a null SelectedItem is
        /// skipped. Items that are not WorkModePar leave ps.WorkMode unchanged.
        /// </summary>
        private void cmbWorkMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbWorkMode.SelectedItem != null)
            {
                if (cmbWorkMode.SelectedItem is WorkModePar)
                {
                    // The combo item's Id, not its position in the list, is what gets stored in
                    // ps.
                    ps.WorkMode = ((WorkModePar)cmbWorkMode.SelectedItem).Id;
                }
            }
        }

        /// <summary>
        /// Same pattern as the work-mode combo: only a non-null ScanTimesPar item updates
        /// ps.ScanTimes, using its Id.
        /// </summary>
        private void cmbScanTimes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbScanTimes.SelectedItem != null)
            {
                if (cmbScanTimes.SelectedItem is ScanTimesPar)
                {
                    ps.ScanTimes = ((ScanTimesPar)cmbScanTimes.SelectedItem).Id;
                }
            }
        }
        
        /// <summary>
        /// Refreshes undo and redo from the step history of the group being edited (editFsIndex)
        /// and its sub-index editfdIndex. Each button is enabled or disabled together with its
        /// icon, which switches between the normal and gray image resources. The resource keys must
        /// exist, since each lookup is cast straight to BitmapImage.
        /// </summary>
        public void SetGoBackAndGoForwardButtonStates()
        {
            // CanGoBack and CanGoForward are checked separately, so both buttons can be enabled at
            // once, for example in the middle of the history.
            if (fieldSetStepsInfos[editFsIndex].CanGoBack(editfdIndex))
            {
                btnUndo.IsEnabled = true;
                imgUndo.Source = (BitmapImage)Resources["Undo"];
            }
            else
            {
                btnUndo.IsEnabled = false;
                imgUndo.Source = (BitmapImage)Resources["Undo_Gray"];
            }

            if (fieldSetStepsInfos[editFsIndex].CanGoForward(editfdIndex))
            {
                btnRedo.IsEnabled = true;
                imgRedo.Source = (BitmapImage)Resources["Redo"];
            }
            else
            {
                btnRedo.IsEnabled = false;
                imgRedo.Source = (BitmapImage)Resources["Redo_Gray"];
            }
        }

        /// <summary>
        /// Lets other code turn the delete button on or off. This file only passes the flag
        /// through.
        /// </summary>
        public void SetDeleteButtonState(bool enabled)
        {
            btnDelete.IsEnabled = enabled;
        }

        /// <summary>
        /// The check is repeated even though the button should already be disabled when undo is
        /// impossible. GoBack then only runs when history exists for the current group and
        /// sub-index.
        /// </summary>
        private void btnUndo_Click(object sender, RoutedEventArgs e)
        {
            if (fieldSetStepsInfos[editFsIndex].CanGoBack(editfdIndex))
            {
                // The history moves first and zoneControl redraws from it second. Calling
                // GoBackOrGoForward before GoBack would show the old state.
                fieldSetStepsInfos.GoBack(editFsIndex,editfdIndex);

                zoneControl.GoBackOrGoForward();
                // Button states are recomputed after each step, because one undo can exhaust the
                // history or make redo possible.
                SetGoBackAndGoForwardButtonStates();
            }
        }

        private void btnRedo_Click(object sender, RoutedEventArgs e)
        {
            if (fieldSetStepsInfos[editFsIndex].CanGoForward(editfdIndex))
            {
                // Mirrors undo: advance the history for editFsIndex and editfdIndex, redraw
                // zoneControl, then refresh both buttons.
                fieldSetStepsInfos.GoForward(editFsIndex, editfdIndex);

                zoneControl.GoBackOrGoForward();
                SetGoBackAndGoForwardButtonStates();
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Deletion is left entirely to zoneControl.
            zoneControl.Delete();
        }

        /// <summary>
        /// Saves ps to cfgFileName, asking for a path only when no file name is known yet. An empty
        /// cfgFileName means the configuration has not been saved or opened in this session. Any
        /// exception, such as an I/O or serialization failure, is caught and its message shown.
        /// </summary>
        private void miSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (cfgFileName == "")
                {
                    SaveFileDialog sfd = new SaveFileDialog();
                    sfd.Filter = "数据文件 (*.bin)|*.bin|All files (*.*)|*.*";
                    sfd.FilterIndex = 1;

                    // If the dialog is cancelled, nothing is written and cfgFileName stays empty,
                    // so the next Save asks again.
                    if ((bool)sfd.ShowDialog())
                    {
                        // The chosen path is kept before writing. Later Save clicks then overwrite
                        // this file without a dialog, even if this write throws.
                        cfgFileName = sfd.FileName;

                        using FileStream fs = new FileStream(cfgFileName, FileMode.Create, FileAccess.Write);
                        using GZipStream gs = new GZipStream(fs, CompressionMode.Compress);
                        BinaryFormatter bf = new BinaryFormatter();

                        // ps is serialized through the GZip layer, so the file holds compressed
                        // BinaryFormatter data, which miOpen reverses.
                        bf.Serialize(gs, ps);

                        // Closing the GZip stream first flushes the last compressed block to the
                        // file before the success message appears. The using declarations dispose
                        // both streams again at the end of the scope, which has no further effect.
                        gs.Close();
                        fs.Close();
                        MessageBox.Show("文件已保存");
                    }
                }
                else
                {
                    using FileStream fs = new FileStream(cfgFileName, FileMode.Create, FileAccess.Write);
                    using GZipStream gs = new GZipStream(fs, CompressionMode.Compress);
                    BinaryFormatter bf = new BinaryFormatter();

                    bf.Serialize(gs, ps);

                    
                    gs.Close();
                    fs.Close();
                    MessageBox.Show("文件已保存");
                }

                
                    
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }

        }

        /// <summary>
        /// Always asks for a path and then makes it the current cfgFileName. The file format
        /// matches Save. If the dialog is cancelled, the previous file name is kept.
        /// </summary>
        private void miSaveAs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "数据文件 (*.bin)|*.bin|All files (*.*)|*.*";
            sfd.FilterIndex = 1;

            if ((bool)sfd.ShowDialog())
            {
                cfgFileName = sfd.FileName;

                using FileStream fs = new FileStream(cfgFileName, FileMode.Create, FileAccess.Write);
                using GZipStream gs = new GZipStream(fs, CompressionMode.Compress);
                BinaryFormatter bf = new BinaryFormatter();

                bf.Serialize(gs, ps);

                gs.Close();
                fs.Close();
                MessageBox.Show("文件已保存");
            }
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }
        }

        private void miExit_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Loads a configuration written by Save, Save As or New. The open dialog has no filter, so
        /// any file can be picked. A file that is not GZip data, cannot be deserialized, or is not
        /// a ProjectSerialize ends in the catch block with its message shown, and ps is not
        /// changed.
        /// </summary>
        private void miOpen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog ofd = new OpenFileDialog();
                if ((bool)ofd.ShowDialog())
                {
                    using FileStream fs = new FileStream(ofd.FileName, FileMode.Open, FileAccess.Read);
                    using GZipStream gs = new GZipStream(fs, CompressionMode.Decompress);
                    BinaryFormatter bf = new BinaryFormatter();
                    // The binder is assigned before Deserialize, so it takes part in type
                    // resolution for this stream.
                    bf.Binder = new ProjectSerializeBinder();

                    // The loaded object goes into a temporary first. ps changes only after the
                    // model number check passes and, when needed, the user confirms.
                    ProjectSerialize opsTmp = (ProjectSerialize)bf.Deserialize(gs);

                    
                    gs.Close();
                    fs.Close();

                    // A model number that App does not recognize rejects the file. Nothing in ps
                    // changes and cfgFileName is not updated.
                    if (App.IsValidModelNumber(opsTmp.ModelNumber))
                    {
                        // If the file's model differs from the current one, the user is asked to
                        // switch device type. Answering No leaves ps, the UI and cfgFileName
                        // exactly as they were.
                        if (opsTmp.ModelNumber != ps.ModelNumber)
                        {
                            string message = "当前设备类型为" + App.GetDisplayModelNumber(ps.ModelNumber)
                                + ",是否切换到" + App.GetDisplayModelNumber(opsTmp.ModelNumber) + "?";

                            if (System.Windows.MessageBox.Show(this, message,
                                "设别类型转换", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                            {
                                // Only when cmdMode is above 2 is it set to 100 and
                                // CommunicationConnect(2) called, before the user data is rebuilt
                                // for the new model.
                                if (cmdMode > 2)
                                {
                                    cmdMode = 100;

                                    CommunicationConnect(2);
                                }

                                // InitUserData runs with the file's model number before ps.Copy.
                                // The values copied from the file are therefore the last ones this
                                // handler writes into ps.
                                InitUserData(opsTmp.ModelNumber);

                                ps.Copy(opsTmp);

                                // The four input enable flags are read back from the loaded ps, so
                                // the cached inputEnables array matches the file before the views
                                // are rebuilt.
                                for (int i = 0; i < 4; i++)
                                {
                                    inputEnables[i] = ps.IsInputEnabled(i);
                                }

                                InitSmallViewsOptionsView();


                                // The UI is rebuilt in order: thumbnail options, main layout for
                                // the new model, main view for editFsIndex, then UpdateViews.
                                ChangeMainUI(ps.ModelNumber);
                                SetMainView();

                                UpdateViews();

                                // Stores the new model number as a string value under a subkey of
                                // the current user's Software key, so it persists beyond this
                                // session.
                                RegistryKey rk = Registry.CurrentUser.OpenSubKey("SoftWare", true);
                                RegistryKey rk1 = rk.CreateSubKey("CYVALIX");
                                rk1.SetValue("ModelNumber", ps.ModelNumber, RegistryValueKind.String);
                                rk.Close();
                                rk1.Close();

                                cfgFileName = ofd.FileName;
                                MessageBox.Show("打开配置成功！");
                            }
                        }
                        else
                        {

                            // Same model: the data is copied without reinitializing user data or
                            // rebuilding the layout. Only the input flags and views are refreshed.
                            ps.Copy(opsTmp);

                            // While isInitializing is true, the cbInput handlers below return at
                            // once. Any checkbox events raised during UpdateViews then do not call
                            // ps.EnableInputs or refresh the thumbnail options.
                            isInitializing = true;

                            for (int i = 0; i < 4; i++)
                            {
                                inputEnables[i] = ps.IsInputEnabled(i);
                            }

                            UpdateViews();
                            isInitializing = false;

                            cfgFileName = ofd.FileName;
                            MessageBox.Show("打开配置成功！");
                        }
                    }
                    else
                    {
                        MessageBox.Show("不能识别的设备型号！");
                    }
                }
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
            }
        }

        /// <summary>
        /// Starts a fresh configuration for the current model. It first offers to save the current
        /// one, using the same logic as miSave. Whether the user says No or cancels the save
        /// dialog, the reset still goes ahead.
        /// </summary>
        private void miNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(MessageBox.Show("是否保存当前配置？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                {
                    if (cfgFileName == "")
                    {
                        SaveFileDialog sfd = new SaveFileDialog();
                        sfd.Filter = "数据文件 (*.bin)|*.bin|All files (*.*)|*.*";
                        sfd.FilterIndex = 1;

                        if ((bool)sfd.ShowDialog())
                        {
                            cfgFileName = sfd.FileName;

                            using FileStream fs = new FileStream(cfgFileName, FileMode.Create, FileAccess.Write);
                            using GZipStream gs = new GZipStream(fs, CompressionMode.Compress);
                            BinaryFormatter bf = new BinaryFormatter();

                            bf.Serialize(gs, ps);

                            gs.Close();
                            fs.Close();
                            MessageBox.Show("文件已保存");
                        }
                    }
                    else
                    {
                        using FileStream fs = new FileStream(cfgFileName, FileMode.Create, FileAccess.Write);
                        using GZipStream gs = new GZipStream(fs, CompressionMode.Compress);
                        BinaryFormatter bf = new BinaryFormatter();

                        bf.Serialize(gs, ps);


                        gs.Close();
                        fs.Close();
                        MessageBox.Show("文件已保存");
                    }
                }

                // The model number is read from ps into a local before InitUserData runs, and the
                // new data is built for that same model.
                string modelNumber = ps.ModelNumber;
                InitUserData(modelNumber);

                // isInitializing is set only after InitUserData, so it covers the view refresh.
                // Checkbox events from those calls are then ignored by the input handlers.
                isInitializing = true;

                InitSmallViewsOptionsView();

                ChangeMainUI(ps.ModelNumber);
                SetMainView();
                UpdateViews();

                isInitializing = false;
            }
            catch(Exception ee )
            {
                MessageBox.Show(ee.Message);
            }
        }

        #region 跑道使能
        /// <summary>
        /// Each input checkbox handler writes one slot of inputEnables: cbInput1 maps to 0 through
        /// cbInput4 to 3. Every change sends the whole four-element array to ps.EnableInputs and
        /// refreshes the thumbnail options.
        /// </summary>
        private void cbInput1_Checked(object sender, RoutedEventArgs e)
        {
            // Events raised while the program itself sets the boxes during loading or reset are
            // ignored. Otherwise ps would be written back while it is being loaded.
            if (isInitializing == true)
                return;

            inputEnables[0] = true;

            // The full array is passed each time, so ps receives the current state of all four
            // inputs, not just the one that changed.
            ps.EnableInputs(inputEnables);

            UpdateSmallViewsOptionsView();
        }

        /// <summary>
        /// Unchecking clears slot 0 and, like the other handlers, pushes the full array and
        /// refreshes the thumbnails.
        /// </summary>
        private void cbInput1_Unchecked(object sender, RoutedEventArgs e)
        {
            if (isInitializing == true)
                return;

            inputEnables[0] = false;

            ps.EnableInputs(inputEnables);

            UpdateSmallViewsOptionsView();
        }

        private void cbInput2_Checked(object sender, RoutedEventArgs e)
        {
            if (isInitializing == true)
                return;

            inputEnables[1] = true;

            ps.EnableInputs(inputEnables);

            UpdateSmallViewsOptionsView();
        }

        private void cbInput2_Unchecked(object sender, RoutedEventArgs e)
        {
            if (isInitializing == true)
                return;

            inputEnables[1] = false;

            ps.EnableInputs(inputEnables);

            UpdateSmallViewsOptionsView();
        }

        private void cbInput3_Checked(object sender, RoutedEventArgs e)
        {
            if (isInitializing == true)
                return;

            inputEnables[2] = true;

            ps.EnableInputs(inputEnables);

            UpdateSmallViewsOptionsView();
        }

        private void cbInput3_Unchecked(object sender, RoutedEventArgs e)
        {
            if (isInitializing == true)
                return;

            inputEnables[2] = false;

            ps.EnableInputs(inputEnables);

            UpdateSmallViewsOptionsView();
        }

        private void cbInput4_Checked(object sender, RoutedEventArgs e)
        {
            if (isInitializing == true)
                return;

            inputEnables[3] = true;

            ps.EnableInputs(inputEnables);

            UpdateSmallViewsOptionsView();
        }

        private void cbInput4_Unchecked(object sender, RoutedEventArgs e)
        {
            if (isInitializing == true)
                return;

            inputEnables[3] = false;

            ps.EnableInputs(inputEnables);

            UpdateSmallViewsOptionsView();
        }
        #endregion

        /// <summary>
        /// Uses the same caption toggle as the profile scan. The read caption starts an FPGA
        /// information read with cmdMode 64, and any other caption only sets stopScan.
        /// </summary>
        private void btnReadFpgaInfo_Click(object sender, RoutedEventArgs e)
        {
            if (btnReadFpgaInfo.Content.ToString() == "读取")
            {
                // stopScan is cleared before cmdMode is set and ReadFpgaInfo is issued, and
                // InitTools runs last, the same order as the diagnose handler.
                stopScan = false;
                cmdMode = 64;

                ReadFpgaInfo();

                InitTools();
            }
            else
            {
                stopScan = true;
            }
        }

        private void miHelp_Click(object sender, RoutedEventArgs e)
        {
            // The help window is shown modally, so the main window is blocked until it closes.
            HelpWin HW = new HelpWin();
            HW.ShowDialog();
        }

        /// <summary>
        /// Only a non-null TrailOptimizePar selection updates ps.FrontJumpOptimizeLevel, using the
        /// item's Id.
        /// </summary>
        private void cmbFrontJumpOptizeLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(cmbFrontJumpOptizeLevel.SelectedItem != null)
            {
                if( cmbFrontJumpOptizeLevel.SelectedItem is TrailOptimizePar)
                {
                    ps.FrontJumpOptimizeLevel = ((TrailOptimizePar)cmbFrontJumpOptizeLevel.SelectedItem).Id;
                }
            }
        }

        private void btnSet_Click(object sender, RoutedEventArgs e)
        {
            // The settings window receives the zone control's canvas and is shown modally.
            SetWin setWin = new SetWin(zoneControl.zoneCanvas);
            setWin.ShowDialog();
        }
        
        /// <summary>
        /// Shows the pointer position over the diagnose view as physical coordinates in the status
        /// bar, using the canvas's current origin and scale.
        /// </summary>
        private void diagControl_MouseMove(object sender, MouseEventArgs e)
        {
            System.Windows.Point cPoint = e.GetPosition(diagControl);

            // Converts the pixel position to millimetres using the diagnose canvas's origin and
            // scale. The third argument is passed as 0.
            System.Windows.Point physicPoint = MathHelper.ScreenPointToPhysicPoint(cPoint, diagControl.zoneCanvas.Origin, 0, diagControl.zoneCanvas.Scale);

            // The angle uses App.AngleResolution and an offset of -90 and is shown with two
            // decimals.
            double angle90 = MathHelper.GetAngleOfPhysicPoint(physicPoint, App.AngleResolution, -90);

            // R is the distance from the origin, truncated by the int cast. For example, a point
            // at X 300 and Y 400 gives sqrt(90000 + 160000) = 500.
            int r = (int)Math.Sqrt(physicPoint.X * physicPoint.X + physicPoint.Y * physicPoint.Y);

            // X and Y use Math.Round, which rounds halves to the nearest even number, so 2.5 shows
            // as 2 and 3.5 as 4.
            string cordinateInfo = string.Format("X:{0}mm,Y:{1}mm,R:{2}mm,θ:{3:F2}",
                Math.Round(physicPoint.X), Math.Round(physicPoint.Y), r, angle90);

            sbiInfo.Content = cordinateInfo;
        }

        /// <summary>
        /// Switches the zone view between draw mode 0 and draw mode 1. fieldScanDrawMode keeps the
        /// current state, the button turns blue while mode 1 is on, and zoneControl.DrawMode is
        /// given the same value so the flag and the control stay in step.
        /// </summary>
        private void btnFieldScanDrawMode_Click(object sender, RoutedEventArgs e)
        {
            if (fieldScanDrawMode == 0)
            {
                fieldScanDrawMode = 1;
                btnFieldScanDrawMode.Background = new SolidColorBrush(Colors.Blue);

                zoneControl.DrawMode = 1;

            }
            else
            {
                fieldScanDrawMode = 0;
                // Setting Background to null removes the blue highlight brush when returning to
                // mode 0.
                btnFieldScanDrawMode.Background = null;

                zoneControl.DrawMode = 0;
            }
        }

        /// <summary>
        /// Same toggle as the zone view, but for diagControl, tracked in diagScanDrawMode and shown
        /// on its own button.
        /// </summary>
        private void btnDiagScanDrawMode_Click(object sender, RoutedEventArgs e)
        {
            if (diagScanDrawMode == 0)
            {
                diagScanDrawMode = 1;
                btnDiagScanDrawMode.Background = new SolidColorBrush(Colors.Blue);

                diagControl.DrawMode = 1;

            }
            else
            {
                diagScanDrawMode = 0;
                btnDiagScanDrawMode.Background = null;

                diagControl.DrawMode = 0;
            }
        }
    }
}
