/*
 * Reads the last-used model and a show-start-window flag from a per-user registry key at startup,
 * may let the user confirm them in a start dialog, and stores the chosen model in static fields
 * that other code reads. Static tables hold the supported model identifiers, their display names
 * and the fixed scan geometry. Lookup helpers search these tables in order by exact string match.
 * Unhandled UI-thread exceptions are shown in a message box instead of ending the process.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using CaltaRix.Models;
namespace CaltaRix
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set during startup, either from the dialog's selection or from the registry; it stays
        /// null if the user closes the start dialog.
        /// </summary>
        public static string ModelNumber;

        #region 定义的常量
        /// <summary>
        /// Accepted model identifiers; the first entry is the fallback when the stored value is not
        /// in this list.
        /// </summary>
        public static List<string> ModelNumbers = new List<string> { "YB27-15CE", "YB27-25CE", "YB27-40HE", "YB27-15CS", "YB27-25CS", "YB27-40HS" };

        public static double FieldMaxRadialDistance = 15000; // 300度扫描镜头最大量程15米
        public static double AngleResolution = 0.3; // 0.3度 角分辨率
        public static double StartAngle = -45; // 在雷达默认坐标系中的起始角度为-45度
        public static double EndAngle = 225; // 在雷达默认坐标系中的终止角度为 225度
        /// <summary>
        /// Matches the angle span: (225 - (-45)) / 0.3 = 900 steps, plus one so that both end
        /// angles get a point.
        /// </summary>
        public static int PointCount = 901;
        public static bool DisplayStartWin = true;

        /// <summary>
        /// Pairs each internal identifier with the name shown to the user; the two lookup methods
        /// below search this list.
        /// </summary>
        public static List<ModelNumberPar> ModelNumberPars = new List<ModelNumberPar> {
            new ModelNumberPar("YB27-15CE","AML300-15"),new ModelNumberPar("YB27-25CE", "AML300-25"),new ModelNumberPar("YB27-40HE", "AMLH300-40"),
            new ModelNumberPar("YB27-15CS","ASL300-15"),new ModelNumberPar("YB27-25CS", "ASL300-25"),new ModelNumberPar("YB27-40HS", "ASL300-40"),
        };
        #endregion


        #region 处理应用程序级别事件
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            RegistryKey regPar = Registry.CurrentUser.OpenSubKey("SoftWare", true);
            RegistryKey regRoot = regPar.CreateSubKey("CYVALIX");
            // Defaults are written only when a value is missing, so the reads below always find an
            // entry; a bool passed to SetValue without a kind is stored as its text, "True".
            if (regRoot.GetValue("StartPage") == null)
                regRoot.SetValue("StartPage", true);
            if (regRoot.GetValue("ModelNumber") == null)
                regRoot.SetValue("ModelNumber", "YB27-15CE", RegistryValueKind.String);
            // The flag is compared as text, so any value other than exactly "True" skips the start
            // dialog.
            string startPage = (string)regRoot.GetValue("StartPage", "True");
            string storedModelNumber = (string)regRoot.GetValue("ModelNumber", "YB27-15CE");
            // An unknown stored model, such as one edited by hand, is replaced by the first
            // supported one instead of being passed on.
            if(!IsValidModelNumber(storedModelNumber))
                storedModelNumber = ModelNumbers[0];
            if (startPage == "True")
                DisplayStartWin = true;
            else
                DisplayStartWin = false;
            if (DisplayStartWin)
            {
                StartWindow dlg = new StartWindow(true, storedModelNumber);
                if (dlg.ShowDialog().Value)
                {
                    ModelNumber = dlg.cmbModelNumbers.SelectedValue.ToString();
                    regRoot.SetValue("ModelNumber", ModelNumber, RegistryValueKind.String);
                    // The dialog's DisplayWin choice is saved as "True" or "False", and the text
                    // comparison above reads it on the next start.
                    regRoot.SetValue("StartPage", dlg.DisplayWin, RegistryValueKind.String);
                    DisplayStartWin = dlg.DisplayWin;
                }
                else // 用户主动关闭了启动窗口，就等于用户主动关闭了主窗口
                {
                    Shutdown();
                }
            }
            else
            {
                ModelNumber = storedModelNumber;
            }
            // Both keys are closed on every path, including after Shutdown has been requested.
            regPar.Close();
            regRoot.Close();
        }
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // Marking the exception handled keeps the application running; the empty catch
                // stops a failing message box from raising a second error.
                e.Handled = true;
                MessageBox.Show(e.Exception.Message);
            }
            catch
            {

            }

        }
        private void Application_Exit(object sender, ExitEventArgs e)
        {
          
        }       
       
        // 获取型号信息
        public static ModelNumberPar GetModelNumberPar(string modelNumber)
        {
            // Returns the first entry whose identifier matches exactly, or null when none matches.
            ModelNumberPar res = null;
            for (int i = 0; i < ModelNumberPars.Count; i++)
            {
                if (ModelNumberPars[i].ModelNumber == modelNumber)
                {
                    res = ModelNumberPars[i];
                    break;
                }
            }
            return res;
        }
        // 得到显示的型号
        public static string GetDisplayModelNumber(string modelNumber)
        {
            ModelNumberPar modelNumberPar = null;
            for (int i = 0; i < ModelNumberPars.Count; i++)
            {
                if (ModelNumberPars[i].ModelNumber == modelNumber)
                {
                    modelNumberPar = ModelNumberPars[i];
                    break;
                }
            }
            // An unknown model gives an empty string instead of null.
            return modelNumberPar == null ? "" : modelNumberPar.DiplayModelNumber;
        }
        public static bool IsValidModelNumber(string modelNumber)
        {
            // The comparison is exact and case-sensitive, so null or a differently cased
            // identifier returns false.
            for (int i = 0; i < ModelNumbers.Count; i++)
            {
                if (ModelNumbers[i] == modelNumber)
                    return true;
            }
            return false;
        }
        #endregion


    }
}
