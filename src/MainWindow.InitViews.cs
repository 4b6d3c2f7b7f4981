/*
 * Builds and refreshes the main window's configuration views for one scanner model number.
 * InitUserData creates the ProjectSerialize held in ps and fills the option lists for speed, angle
 * resolution, baud rate, optimisation levels, work mode and scan count. It then picks cmuMode and
 * the zone radius limit from the model, resets the diagnosis and editing state, and calls
 * BindUserData to attach the lists to the combos. InitSmallViewsOptionsView wires the sixteen
 * small views and zone option controls to ps's field sets, so it needs ps to exist first.
 * UpdateViews copies ps values back into the controls, and InitTools, InitToolsCE and InitToolsCD
 * enable or disable buttons from cmdMode, cmdMode232 and the model family.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Concurrent;
using CaltaRix.Models;

namespace CaltaRix
{
    public partial class MainWindow
    {
        /*----------------------------------初始化界面方法----------------------------------*/

        /*    初始化用户数据。
         *  1  初始化ProjectSerialize类型，使ps的成员ModelNumber为modelNumber，完成ps里FieldSets、FieldSetOptions的初始化。
         *  2  根据ps.ModelNumber确定其它数据初始化策略
         */
        void InitUserData(string modelNumber)
        {
            //4个输入信号使用情况
            inputEnables = new bool[4];
            // Inputs 1 and 2 start enabled and inputs 3 and 4 start disabled. The same array is
            // later shown in cbInputs and passed to every zone option control.
            inputEnables[0] = true;
            inputEnables[1] = true;
            inputEnables[2] = false;
            inputEnables[3] = false;

            //初始化ProjectSerialize的参数
            ps = new ProjectSerialize(modelNumber);
            // EnableInputs is handed the inputEnables array only after its four flags are set, so
            // ps starts with inputs 1 and 2 on and inputs 3 and 4 off.
            ps.EnableInputs(inputEnables);

            //CALTAVEL-XE-NN0/NN1上位机需显示的转速
            motorSpeeds.Clear();
            // Speeds 3 to 7 are common to every model. Speed 8 is appended further down for every
            // model except the CD, CS and CR pairs.
            motorSpeeds.Add(new MotorSpeedPar(3));
            // Each option list in this method is cleared before it is filled, so calling
            // InitUserData again with another model number rebuilds the lists instead of appending
            // duplicate entries.
            motorSpeeds.Add(new MotorSpeedPar(4));
            motorSpeeds.Add(new MotorSpeedPar(5));
            motorSpeeds.Add(new MotorSpeedPar(6));
            motorSpeeds.Add(new MotorSpeedPar(7));
            // This runs before the model-specific speed 8 is appended. UpdateParsView calls it
            // again on every refresh.
            AngleResolutionModify();

            //CALTAVEL-XR-NN0上位机需显示的转速
            motorSpeeds232.Clear();
            // The 232 speed list holds six entries, with arguments 20, 25, 28, 30, 40 and 50.
            // BindUserData binds it only for CR model numbers, and UpdateParsView selects from it
            // through MotorSpeedPar232.GetIdFromValue.
            motorSpeeds232.Add(new MotorSpeedPar232(20));
            motorSpeeds232.Add(new MotorSpeedPar232(25));
            motorSpeeds232.Add(new MotorSpeedPar232(28));
            motorSpeeds232.Add(new MotorSpeedPar232(30));
            motorSpeeds232.Add(new MotorSpeedPar232(40));
            motorSpeeds232.Add(new MotorSpeedPar232(50));

            //CALTAVEL-XR-NN0上位机需显示的角分辨率
            angleResolutuions232.Clear();
            // Three entries, with arguments 1 to 3. They are bound to cmbAngleResolution only for
            // CR models, together with the 232 speed list, and are selected through
            // AngleResolutionPar232.GetIdFromValue on ps.AngleResolution232.
            angleResolutuions232.Add(new AngleResolutionPar232(1));
            angleResolutuions232.Add(new AngleResolutionPar232(2));
            angleResolutuions232.Add(new AngleResolutionPar232(3));

            //CALTAVEL-XR-NN0上位机需显示的波特率
            baudRatePars232.Clear();
            // Baud-rate ids run from 1 to 16 inclusive.
            for (int i = 1; i <= 16; i++)
            {
                // Every model gets this full sixteen-entry list, because BindUserData binds
                // cmbBaudRate to it unconditionally and UpdateParsView assigns ps.BaudRate to that
                // combo for all models.
                baudRatePars232.Add(new BaudRatePar232(i));
            }

            //后续优化的等级
            trailOptimizePars.Clear();
            for (int i = 0; i < 16; i++)
            {
                // Sixteen trailing levels, 0 to 15. UpdateParsView selects among them with
                // ps.TrailOptimizeLevel for every model.
                trailOptimizePars.Add(new TrailOptimizePar(i));
            }

            //前跳优化的等级
            frontJumpOptimizePars.Clear();
            // The front-jump levels reuse TrailOptimizePar but offer only 4 levels (0 to 3),
            // against 16 levels (0 to 15) for trailing optimization.
            for (int i = 0; i < 4; i++)
            {
                // UpdateParsView selects from this shorter list with ps.FrontJumpOptimizeLevel for
                // every model.
                frontJumpOptimizePars.Add(new TrailOptimizePar(i));
            }

            //工作模式选项
            workModePars.Clear();
            // The work modes carry ids 1 and 2. cmbWorkMode is later given ps.WorkMode directly as
            // its SelectedValue.
            workModePars.Add(new WorkModePar(1, "PNP"));
            workModePars.Add(new WorkModePar(2, "NPN"));

            scanTimesPars.Clear();
            // The scan-count options are 2 through 8, because the loop bound excludes 9.
            for (int i = 2; i < 9; i++)
            {
                // Each pass adds one ScanTimesPar, so the list holds seven entries, and
                // cmbScanTimes is selected from it by ps.ScanTimes.
                scanTimesPars.Add(new ScanTimesPar(i));
            }

            //通过ps.ModelNumber确定其它初始化策略.
            if (ps.ModelNumber == "YB27-15CE" || ps.ModelNumber == "YB27-25CE" || ps.ModelNumber == "YB27-40CE")
            {
                // CE models get speed 8 and a cmuMode of 0 but keep their current editFsIndex
                // until it is reset further down.
                motorSpeeds.Add(new MotorSpeedPar(8));
                // cmuMode is 0 for the CE, CD, HE and HD models, and 1 for CS, CR, HS and any
                // unrecognised model number.
                cmuMode = 0;
                // Only the CE branch binds the combos here as well. BindUserData repeats exactly
                // the same binding for CE model numbers at the end of this method, so the outcome
                // is the same either way.
                cmbMotorSpeed.ItemsSource = motorSpeeds;
                cmbAngleResolution.ItemsSource = angleResolutuions;
            }
            else if (ps.ModelNumber == "YB27-15CD" || ps.ModelNumber == "YB27-25CD")
            {
                cmuMode = 0;
                editFsIndex = 0;
            }
            else if (ps.ModelNumber == "YB27-15CS" || ps.ModelNumber == "YB27-25CS")
            {
                cmuMode = 1;
                editFsIndex = 0;
            }
            else if (ps.ModelNumber == "YB27-15CR" || ps.ModelNumber == "YB27-25CR")
            {
                // CR model numbers are the ones that BindUserData binds to motorSpeeds232 and
                // angleResolutuions232. The absence of speed 8 therefore affects only motorSpeeds,
                // which these models do not display.
                cmuMode = 1;
            }
            else if (ps.ModelNumber == "YB27-25HE" || ps.ModelNumber == "YB27-35HE" || ps.ModelNumber == "YB27-40HE")
            {
                // HE, HD and HS models all gain speed 8. They differ only in cmuMode, which is 0
                // for HE and HD and 1 for HS.
                motorSpeeds.Add(new MotorSpeedPar(8));
                cmuMode = 0;
            }
            else if (ps.ModelNumber == "YB27-25HD" || ps.ModelNumber == "YB27-35HD" || ps.ModelNumber == "YB27-40HD")
            {
                motorSpeeds.Add(new MotorSpeedPar(8));
                cmuMode = 0;
                editFsIndex = 0;
            }
            else if (ps.ModelNumber == "YB27-25HS" || ps.ModelNumber == "YB27-35HS" || ps.ModelNumber == "YB27-40HS")
            {
                motorSpeeds.Add(new MotorSpeedPar(8));
                cmuMode = 1;
                editFsIndex = 0;
            }
            else
            {
                // An unrecognised model number lands here and gets speed 8 and cmuMode 1, like HS.
                // BindUserData still gives it the standard lists, but UpdateParsView selects no
                // speed or angle resolution for it.
                motorSpeeds.Add(new MotorSpeedPar(8));
                cmuMode = 1;
            }

            //不同的畸变产生的最大测量区域不一样,因此在此处根据型号设定它
            if (ps.IsCSModel || ps.IsCDModel)
            {
                // A 15 model gets 15000. Every other CS or CD model gets 25000.
                if (ps.Is15)
                {
                    // A model for which none of IsCSModel, IsCDModel, IsHSModel and IsHDModel is
                    // true falls into the empty else below. It leaves App.FieldMaxRadialDistance
                    // at whatever value it already held, and UpdateFieldDrawView copies that value
                    // to the zone editor either way.
                    App.FieldMaxRadialDistance = 15000.0;
                }
                else
                {
                    App.FieldMaxRadialDistance = 25000.0;
                }
            }
            else if (ps.IsHSModel || ps.IsHDModel)
            {
                // A 25 model gets 25000 and a 35 model gets 35000. Any other HS or HD model falls
                // through to 40000.
                if (ps.Is25)
                {
                    App.FieldMaxRadialDistance = 25000.0;
                }
                else if (ps.Is35)
                {
                    App.FieldMaxRadialDistance = 35000.0;
                }
                else
                {
                    App.FieldMaxRadialDistance = 40000.0;
                }
            }
            else
            {

            }

            //诊断参数初始化
            psDiag = new ProjectSerialize();
            // psDiag is a second ProjectSerialize, created with the parameterless constructor and
            // kept apart from ps. diagState is rebuilt, and diagFsIndex restarts at field set 0 on
            // every call.
            diagState = new DiagState();
            diagFsIndex = 0;

            //扫描区域编辑参数初始化
            fieldSetStepsInfos = new FieldSetStepsInfos();
            // Every model starts editing at field set 0 and field definition 0, whatever the
            // branches above assigned.
            editFsIndex = 0;
            // fieldSetStepsInfos has just been replaced by a new object. As a result, step records
            // from before this call can no longer be reached through SetMainView, which reads
            // fieldSetStepsInfos[editFsIndex].
            editfdIndex = 0;

            //显示8个默认点按钮处理
            isShowAlPoint = false;

            // 绑定UI接件数据
            BindUserData();
        }

        /// <summary>
        /// Attaches the lists filled by InitUserData to the combo boxes and the point and
        /// pulse-width collections to the list views. It reads only ps.ModelNumber, so ps must
        /// already exist. CR model numbers get the 232 speed and angle lists. Every other branch,
        /// including the fallback for unrecognised models, binds motorSpeeds and angleResolutuions,
        /// so those branches are identical in effect.
        /// </summary>
        void BindUserData()
        {
            //------绑定控件源-------
            //电机转速和角分辨率绑定
            if (ps.ModelNumber == "YB27-15CE" || ps.ModelNumber == "YB27-25CE" || ps.ModelNumber == "YB27-40CE")
            {
                cmbMotorSpeed.ItemsSource = motorSpeeds;
                cmbAngleResolution.ItemsSource = angleResolutuions;
            }
            else if (ps.ModelNumber == "YB27-15CD" || ps.ModelNumber == "YB27-25CD")
            {
                cmbMotorSpeed.ItemsSource = motorSpeeds;
                cmbAngleResolution.ItemsSource = angleResolutuions;
            }
            else if (ps.ModelNumber == "YB27-15CS" || ps.ModelNumber == "YB27-25CS")
            {
                cmbMotorSpeed.ItemsSource = motorSpeeds;
                cmbAngleResolution.ItemsSource = angleResolutuions;
            }
            else if (ps.ModelNumber == "YB27-15CR" || ps.ModelNumber == "YB27-25CR")
            {
                // These CR model numbers match the CR branch of UpdateParsView, which converts ps
                // values with the 232 GetIdFromValue methods so that the selected ids come from
                // these same lists.
                cmbMotorSpeed.ItemsSource = motorSpeeds232;
                cmbAngleResolution.ItemsSource = angleResolutuions232;
            }
            else if (ps.ModelNumber == "YB27-25HE" || ps.ModelNumber == "YB27-35HE" || ps.ModelNumber == "YB27-40HE")
            {
                cmbMotorSpeed.ItemsSource = motorSpeeds;
                cmbAngleResolution.ItemsSource = angleResolutuions;
            }
            else if (ps.ModelNumber == "YB27-25HD" || ps.ModelNumber == "YB27-35HD" || ps.ModelNumber == "YB27-40HD")
            {
                cmbMotorSpeed.ItemsSource = motorSpeeds;
                cmbAngleResolution.ItemsSource = angleResolutuions;
            }
            else if (ps.ModelNumber == "YB27-25HS" || ps.ModelNumber == "YB27-35HS" || ps.ModelNumber == "YB27-40HS")
            {
                cmbMotorSpeed.ItemsSource = motorSpeeds;
                cmbAngleResolution.ItemsSource = angleResolutuions;
            }
            else
            {
                cmbMotorSpeed.ItemsSource = motorSpeeds;
                cmbAngleResolution.ItemsSource = angleResolutuions;
            }

            // The baud-rate combo is bound to the 232 list for every model.
            cmbBaudRate.ItemsSource = baudRatePars232;
            // Both optimisation combos use TrailOptimizePar items, but the trailing list offers
            // sixteen levels and the front-jump list offers four.
            cmbTrailOptizeLevel.ItemsSource = trailOptimizePars;
            cmbFrontJumpOptizeLevel.ItemsSource = frontJumpOptimizePars;

            //工作模式绑定
            cmbWorkMode.ItemsSource = workModePars;

            //扫描次数绑定
            cmbScanTimes.ItemsSource = scanTimesPars;

            //列表视图绑定设置
            lv.DataContext = scanPointInfos;

            //Grid诊断列表视图绑定设置
            dgLv.DataContext = diagPointInfos;

            //FPGA设置视图绑定设置
            fpgaLv.ItemsSource = pulseWidthInfos;
        }

        //包括空间点，区域等，除输入，电机转速，角分辨率
        void InitSmallViewsOptionsView()
        {
            //小信号视图
            cbInputs = new CheckBox[4];
            // cbInputs follows the order of inputEnables. UpdateSmallViewsOptionsView relies on
            // index i of one matching index i of the other when it sets the check marks.
            cbInputs[0] = cbInput1;
            cbInputs[1] = cbInput2;
            cbInputs[2] = cbInput3;
            cbInputs[3] = cbInput4;

            //区域小视图
            smallViews = new Controls.SmallViewControl[16];
            // Slot i holds smallView(i+1). The same index later selects ps.FieldSets[i],
            // zoneOptionControls[i] and, in SetMainView, fieldSetStepsInfos[i].
            smallViews[0] = smallView1;
            smallViews[1] = smallView2;
            smallViews[2] = smallView3;
            smallViews[3] = smallView4;
            smallViews[4] = smallView5;
            smallViews[5] = smallView6;
            smallViews[6] = smallView7;
            smallViews[7] = smallView8;
            smallViews[8] = smallView9;
            smallViews[9] = smallView10;
            smallViews[10] = smallView11;
            smallViews[11] = smallView12;
            smallViews[12] = smallView13;
            smallViews[13] = smallView14;
            smallViews[14] = smallView15;
            smallViews[15] = smallView16;

            //区域选项视图
            zoneOptionControls = new Controls.ZoneOptionControl[16];
            // zpcN is placed at index N-1, the same slot as smallViewN, so the pairing made in the
            // loop below lines up control N with view N.
            zoneOptionControls[0] = zpc1;
            zoneOptionControls[1] = zpc2;
            zoneOptionControls[2] = zpc3;
            zoneOptionControls[3] = zpc4;
            zoneOptionControls[4] = zpc5;
            zoneOptionControls[5] = zpc6;
            zoneOptionControls[6] = zpc7;
            zoneOptionControls[7] = zpc8;
            zoneOptionControls[8] = zpc9;
            zoneOptionControls[9] = zpc10;
            zoneOptionControls[10] = zpc11;
            zoneOptionControls[11] = zpc12;
            zoneOptionControls[12] = zpc13;
            zoneOptionControls[13] = zpc14;
            zoneOptionControls[14] = zpc15;
            zoneOptionControls[15] = zpc16;

            // This needs ps.FieldSets and ps.FieldSetOptions to hold at least 16 entries, so
            // InitUserData must run first. Indexes are 0-based but display names are 1-based; for
            // example, index 0 shows "区域组1".
            for (int i = 0; i < 16; i++)
            {
                // All sixteen small views draw onto the same zoneControl canvas.
                smallViews[i].MainCanvas = zoneControl.zoneCanvas;
                // SetMainView later gives zoneControl the ps.FieldSets entry at this same index,
                // together with this small view as its RelatedSmallView.
                smallViews[i].FieldSet = ps.FieldSets[i];
                smallViews[i].FieldSetIndex = i;
                smallViews[i].DisplayName = "区域组" + (i + 1);
                // Each zone option control is paired with the small view at the same index.
                zoneOptionControls[i].RlmView = smallViews[i];
                zoneOptionControls[i].FieldSetOption = ps.FieldSetOptions[i];
            }
        }

        //更新扫描图
        void UpdateScanView()
        {
            // Scan points are rebuilt from App.StartAngle, App.EndAngle and ps.AngleResolution
            // before the redraw, so a changed angle range or resolution takes effect the next time
            // this runs.
            scanCanvas.InitializeScanPoints(App.StartAngle, App.EndAngle, ps.AngleResolution);
            scanCanvas.UpdateView();
        }

        //更新扫描图，CALTAVEL-XR-NN0
        void UpdateScanViewR232()
        {
            // This matches UpdateScanView except for the resolution source, ps.AngleResolution232.
            // UpdateViews chooses between the two with ps.IsXRModel.
            scanCanvas.InitializeScanPoints(App.StartAngle, App.EndAngle, ps.AngleResolution232);
            scanCanvas.UpdateView();
        }

        //更新诊断图
        void UpdateDiagView()
        {
        }

        //更新正前方图
        void UpdateR232FrontView()
        {
            // The front canvas is initialised with the same App angle range as the scan view and
            // with ps.AngleResolution.
            frontCanvas.InitializeScanPoints(App.StartAngle, App.EndAngle, ps.AngleResolution);
            frontCanvas.UpdateView();
        }

        //初始化区域绘制、控制按钮状态
        void InitFieldDrawToolState()
        {
            // Only button states are set here, and zoneControl itself is not touched. SetMainView
            // repeats the field-select and back/forward updates whenever the edited field set
            // changes.
            SetFieldSelectButtonStates();       //区域选择按钮状态
            SetFieldDrawButtonStates();         //区域绘制按钮状态
            SetGoBackAndGoForwardButtonStates();  //返回和前进按钮状态
            SetDisplayPointButtonStates();      //8个特殊点显示按钮状态
        }

        /*---------------------------------更新界面视图的方法----------------------------------*/
        void UpdateSmallViewsOptionsView()
        {
            // This needs cbInputs from InitSmallViewsOptionsView and a four-element inputEnables,
            // because it indexes 0 to 3 in both.
            for (int i = 0; i < 4; i++)
            {
                // Each check box receives a plain bool, so it is always set to checked or
                // unchecked and never to the indeterminate state.
                cbInputs[i].IsChecked = inputEnables[i];
            }

            for (int i = 0; i < 16; i++)
            {
                // Each zone option control receives the whole four-flag input array, and then its
                // paired small view redraws.
                zoneOptionControls[i].UpdateView(inputEnables);
                smallViews[i].UpdateView();
            }
        }
        void UpdateViews()
        {
            // Parameters are pushed into the combos first, then into the zone panels and the zone
            // editor, and finally into the scan and front canvases.
            UpdateParsView();
            UpdateSmallViewsOptionsView();
            UpdateFieldDrawView();

            // XR models build scan points from AngleResolution232, and all other models from
            // AngleResolution.
            if (ps.IsXRModel)
            {
                UpdateScanViewR232();
            }
            else
            {
                UpdateScanView();
            }

            // The front view is refreshed for every model, not only XR.
            UpdateR232FrontView();
        }
        void UpdateFieldDrawView()
        {
            // The model-dependent limit set in InitUserData is copied before redrawing, so the
            // zone editor uses the current model's range.
            zoneControl.FieldMaxRadialDistance = App.FieldMaxRadialDistance;
            zoneControl.UpdateView();
        }
        public void SetMainView()
        {
            // zoneControl gets a reference back to this window before its step record, related
            // small view and field set are replaced below.
            zoneControl.ParentWin = this;
            // editFsIndex must be 0 to 15. Each field set has its own step record in
            // fieldSetStepsInfos, so switching groups brings back that group's history.
            zoneControl.FieldSetSteps = fieldSetStepsInfos[editFsIndex];//重建栈
            zoneControl.RelatedSmallView = smallViews[editFsIndex];
            zoneControl.FieldSet = ps.FieldSets[editFsIndex];
            // The label uses the 1-based group number, so an editFsIndex of 3 shows 区域组4.
            tbSeletedFieldSet.Text = "区域组" + (editFsIndex + 1);
            UpdateSmallViewState(editFsIndex);
            SetFieldSelectButtonStates();       //区域选择按钮状态
            // The back and forward buttons are refreshed after the step record is swapped, so they
            // reflect the selected group.
            SetGoBackAndGoForwardButtonStates();  //返回和前进按钮状态
        }
        void UpdateParsView()
        {
            //桥接基本器具属性和界面显示属性
            tbDeviceDescription.Text = ps.DeviceDescription;
            // The model number is displayed through App.GetDisplayModelNumber, not as the raw
            // string stored in ps.
            tbModelNumber.Text = App.GetDisplayModelNumber(ps.ModelNumber);
            // Work mode, scan count and baud rate are assigned to SelectedValue exactly as stored.
            // They get no GetIdFromValue conversion, unlike the speed and angle resolution below.
            cmbWorkMode.SelectedValue = ps.WorkMode;
            cmbScanTimes.SelectedValue = ps.ScanTimes;
            cmbBaudRate.SelectedValue = ps.BaudRate;
            // AngleResolutionModify runs on every refresh, before the angle-resolution selection
            // below, just as InitUserData calls it once while building the option lists.
            AngleResolutionModify();
            if (ps.ModelNumber == "YB27-15CE" || ps.ModelNumber == "YB27-25CE" || ps.ModelNumber == "YB27-40CE")
            {
                // The combos select by id, so each stored value is first converted with
                // GetIdFromValue.
                cmbMotorSpeed.SelectedValue = MotorSpeedPar.GetIdFromValue(ps.MotorSpeed);
                cmbAngleResolution.SelectedValue = AngleResolutionPar.GetIdFromValue(ps.AngleResolution);
            }
            else if (ps.ModelNumber == "YB27-15CD" || ps.ModelNumber == "YB27-25CD")
            {
                cmbMotorSpeed.SelectedValue = MotorSpeedPar.GetIdFromValue(ps.MotorSpeed);
                cmbAngleResolution.SelectedValue = AngleResolutionPar.GetIdFromValue(ps.AngleResolution);
            }
            else if (ps.ModelNumber == "YB27-15CS" || ps.ModelNumber == "YB27-25CS")
            {
                cmbMotorSpeed.SelectedValue = MotorSpeedPar.GetIdFromValue(ps.MotorSpeed);
                cmbAngleResolution.SelectedValue = AngleResolutionPar.GetIdFromValue(ps.AngleResolution);
            }
            else if (ps.ModelNumber == "YB27-15CR" || ps.ModelNumber == "YB27-25CR")
            {
                // CR models look up the 232 tables, with speed taken from ps.MotorSpeed and angle
                // taken from ps.AngleResolution232.
                cmbMotorSpeed.SelectedValue = MotorSpeedPar232.GetIdFromValue(ps.MotorSpeed);
                cmbAngleResolution.SelectedValue = AngleResolutionPar232.GetIdFromValue(ps.AngleResolution232);
            }
            else if (ps.ModelNumber == "YB27-25HE" || ps.ModelNumber == "YB27-35HE" || ps.ModelNumber == "YB27-40HE")
            {
                cmbMotorSpeed.SelectedValue = MotorSpeedPar.GetIdFromValue(ps.MotorSpeed);
                cmbAngleResolution.SelectedValue = AngleResolutionPar.GetIdFromValue(ps.AngleResolution);
            }
            else if (ps.ModelNumber == "YB27-25HD" || ps.ModelNumber == "YB27-35HD" || ps.ModelNumber == "YB27-40HD")
            {
                cmbMotorSpeed.SelectedValue = MotorSpeedPar.GetIdFromValue(ps.MotorSpeed);
                cmbAngleResolution.SelectedValue = AngleResolutionPar.GetIdFromValue(ps.AngleResolution);
            }
            else if (ps.ModelNumber == "YB27-25HS" || ps.ModelNumber == "YB27-35HS" || ps.ModelNumber == "YB27-40HS")
            {
                cmbMotorSpeed.SelectedValue = MotorSpeedPar.GetIdFromValue(ps.MotorSpeed);
                cmbAngleResolution.SelectedValue = AngleResolutionPar.GetIdFromValue(ps.AngleResolution);
            }
            else
            {

            }
            // A model number outside every branch above leaves the speed and angle-resolution
            // combos as they were, but the two optimisation levels are still selected for all
            // models.
            cmbTrailOptizeLevel.SelectedValue = ps.TrailOptimizeLevel;
            cmbFrontJumpOptizeLevel.SelectedValue = ps.FrontJumpOptimizeLevel;
        }
        
        void InitTools()
        {
            // The menu check mirrors App.DisplayStartWin each time InitTools runs, so a change to
            // that setting shows up on the next call.
            if (App.DisplayStartWin)
            {
                miDisplayStartWin.IsChecked = true;
            }
            else
            {
                miDisplayStartWin.IsChecked = false;
            }

            // The device type can be changed only while neither cmdMode nor cmdMode232 has reached
            // 2. Any value of 2 or above on either one locks it.
            if (cmdMode >= 2 || cmdMode232 >= 2)
            {
                miChangeDeviceType.IsEnabled = false;
            }
            else
            {
                miChangeDeviceType.IsEnabled = true;
            }

            // The tool layout is chosen by the model-family properties of ps, not by the
            // model-number strings that InitUserData and BindUserData compare.
            if (ps.IsXEModel)
            {
                InitToolsCE();
            }
            else if (ps.IsXDModel)
            {
                InitToolsCD();
            }
            else if(ps.IsXSModel)
            {
                InitToolsCS();
            }
            else
            {
                // Every model that is not XE, XD or XS gets the CR button layout, including XR and
                // unrecognised model numbers.
                InitToolsCR();
            }
        }

        /// <summary>
        /// Sets the CE button layout from cmdMode alone; cmdMode232 and cmuMode are not read.
        /// Values below 2 give the disconnected layout, 2 the connected one, and 42 a partly
        /// disconnected one. A value of 43 returns without changing any control, 50 leaves only
        /// Stop, 64 is the FPGA-read layout, and any other value disables everything while showing
        /// connected.
        /// </summary>
        void InitToolsCE()
        {
            // Values below 2 are the disconnected layout.
            if (cmdMode < 2)
            {
                btnConnect.IsEnabled = true;
                btnDisconnect.IsEnabled = false;
                btnUpload.IsEnabled = false;
                btnDownLoad.IsEnabled = false;
                btnStart.IsEnabled = false;
                btnStop.IsEnabled = false;
                // The status text is set to 未连接 or 已连接 in every branch except 43 and 64, which
                // leave it as it was.
                sbiState.Content = "未连接";
                btnStartTest.IsEnabled = false;
                btnAngCalibrate.IsEnabled = false;
                btnDisCalibrate.IsEnabled = false;
                btnReadCalibratePars.IsEnabled = false;
                btnWriteCalibratePars.IsEnabled = false;
                btnRestoreDefault.IsEnabled = false;
                btnCalibrate.IsEnabled = false;
                btnLineTest.IsEnabled = false;
                btnHeighReflectCalibrate.IsEnabled = false;
                btnWrtieSN.IsEnabled = false;
                btnReadBaseInfo.IsEnabled = false;
                tbPrecisionTest.IsEnabled = false;
                btnReadFpgaInfo.IsEnabled = false;
            }
            else if (cmdMode == 2)
            {
                // The connected layout enables every listed control, including btnStart and
                // btnStop together, and re-enables btnReadFpgaInfo.
                btnConnect.IsEnabled = false;
                btnDisconnect.IsEnabled = true;
                btnUpload.IsEnabled = true;
                btnDownLoad.IsEnabled = true;
                btnStart.IsEnabled = true;
                btnStop.IsEnabled = true;
                sbiState.Content = "已连接";
                btnStartTest.IsEnabled = true;
                btnAngCalibrate.IsEnabled = true;
                btnDisCalibrate.IsEnabled = true;
                btnReadCalibratePars.IsEnabled = true;
                btnWriteCalibratePars.IsEnabled = true;
                btnRestoreDefault.IsEnabled = true;
                btnCalibrate.IsEnabled = true;
                btnLineTest.IsEnabled = true;
                btnHeighReflectCalibrate.IsEnabled = true;
                btnWrtieSN.IsEnabled = true;
                btnReadBaseInfo.IsEnabled = true;
                tbPrecisionTest.IsEnabled = true;
                btnReadFpgaInfo.IsEnabled = true;
                // Restores the "读取" label that the cmdMode 64 branch replaces with "停止".
                btnReadFpgaInfo.Content = "读取";
            }
            else if (cmdMode == 42)
            {
                // This resembles the disconnected layout, but btnWrtieSN, btnReadBaseInfo and
                // btnReadFpgaInfo keep their previous state.
                btnConnect.IsEnabled = true;
                btnDisconnect.IsEnabled = false;
                btnUpload.IsEnabled = false;
                btnDownLoad.IsEnabled = false;
                btnStart.IsEnabled = false;
                btnStop.IsEnabled = false;
                sbiState.Content = "未连接";
                btnStartTest.IsEnabled = false;
                btnAngCalibrate.IsEnabled = false;
                btnDisCalibrate.IsEnabled = false;
                btnReadCalibratePars.IsEnabled = false;
                btnWriteCalibratePars.IsEnabled = false;
                btnRestoreDefault.IsEnabled = false;
                btnCalibrate.IsEnabled = false;
                btnLineTest.IsEnabled = false;
                btnHeighReflectCalibrate.IsEnabled = false;
                tbPrecisionTest.IsEnabled = false;
            }
            else if (cmdMode == 43)
            {
            }
            else if (cmdMode == 50)
            {
                // In cmdMode 50 only btnStop is enabled, so stopping is the one action offered.
                btnConnect.IsEnabled = false;
                btnDisconnect.IsEnabled = false;
                btnUpload.IsEnabled = false;
                btnDownLoad.IsEnabled = false;
                btnStart.IsEnabled = false;
                btnStop.IsEnabled = true;
                sbiState.Content = "已连接";
                btnStartTest.IsEnabled = false;
                btnAngCalibrate.IsEnabled = false;
                btnDisCalibrate.IsEnabled = false;
                btnReadCalibratePars.IsEnabled = false;
                btnWriteCalibratePars.IsEnabled = false;
                btnRestoreDefault.IsEnabled = false;
                btnCalibrate.IsEnabled = false;
                btnLineTest.IsEnabled = false;
                btnHeighReflectCalibrate.IsEnabled = false;
                btnWrtieSN.IsEnabled = false;
                btnReadBaseInfo.IsEnabled = false;
                tbPrecisionTest.IsEnabled = false;
                btnReadFpgaInfo.IsEnabled = false;
            }
            else if (cmdMode == 64)
            {
                // Unlike the cmdMode 50 layout, btnStop is disabled here too, and btnConnect and
                // btnDisconnect are off as well.
                btnConnect.IsEnabled = false;
                btnDisconnect.IsEnabled = false;
                btnUpload.IsEnabled = false;
                btnDownLoad.IsEnabled = false;
                btnStart.IsEnabled = false;
                btnStop.IsEnabled = false;
                btnStartTest.IsEnabled = false;
                btnAngCalibrate.IsEnabled = false;
                btnDisCalibrate.IsEnabled = false;
                btnReadCalibratePars.IsEnabled = false;
                btnWriteCalibratePars.IsEnabled = false;
                btnRestoreDefault.IsEnabled = false;
                btnCalibrate.IsEnabled = false;
                btnLineTest.IsEnabled = false;
                btnHeighReflectCalibrate.IsEnabled = false;
                btnWrtieSN.IsEnabled = false;
                btnReadBaseInfo.IsEnabled = false;
                tbPrecisionTest.IsEnabled = false;
                // In this state every other control is disabled and sbiState is left as it was.
                // btnReadFpgaInfo keeps its enabled state and is relabelled "停止", so it acts as
                // the stop control for the running read.
                btnReadFpgaInfo.Content = "停止";
            }
            else
            {
                // This covers any other cmdMode. Everything is disabled and the status shows
                // connected. btnReadFpgaInfo is not touched and keeps its previous state.
                btnConnect.IsEnabled = false;
                btnDisconnect.IsEnabled = false;
                btnUpload.IsEnabled = false;
                btnDownLoad.IsEnabled = false;
                btnStart.IsEnabled = false;
                btnStop.IsEnabled = false;
                sbiState.Content = "已连接";
                btnStartTest.IsEnabled = false;
                btnAngCalibrate.IsEnabled = false;
                btnDisCalibrate.IsEnabled = false;
                btnReadCalibratePars.IsEnabled = false;
                btnWriteCalibratePars.IsEnabled = false;
                btnRestoreDefault.IsEnabled = false;
                btnCalibrate.IsEnabled = false;
                btnLineTest.IsEnabled = false;
                btnHeighReflectCalibrate.IsEnabled = false;
                btnWrtieSN.IsEnabled = false;
                btnReadBaseInfo.IsEnabled = false;
                tbPrecisionTest.IsEnabled = false;
            }
        }

        /// <summary>
        /// Sets the CD button layout. Compared with InitToolsCE, it also drives cmbCmuModes,
        /// btnScanProfile and the two diagnose buttons, adds states 30, 35 and 36, and reads
        /// cmuMode at cmdMode 2. It has no branch for 64, so cmdMode 64 falls to the final else and
        /// disables everything. As in InitToolsCE, cmdMode 43 changes nothing.
        /// </summary>
        void InitToolsCD()
        {
            if (cmdMode < 2)
            {
                // cmbCmuModes is enabled only in this branch and disabled at cmdMode 2. Every
                // other branch leaves it as it is.
                cmbCmuModes.IsEnabled = true;
                btnConnect.IsEnabled = true;
                btnDisconnect.IsEnabled = false;
                btnUpload.IsEnabled = false;
                btnDownLoad.IsEnabled = false;
                btnStart.IsEnabled = false;
                btnStop.IsEnabled = false;
                btnScanProfile.IsEnabled = false;
                // The scan button label is reset here as well as at cmdMode 2. Moving from cmdMode
                // 30 to a value below 2 therefore removes the "停止扫描" label.
                btnScanProfile.Content = "扫描轮廓";
                sbiState.Content = "未连接";
                btnStartDiagnose.IsEnabled = false;
                btnStopDiagnose.IsEnabled = false;
                btnStartTest.IsEnabled = false;
                btnAngCalibrate.IsEnabled = false;
                btnDisCalibrate.IsEnabled = false;
                btnReadCalibratePars.IsEnabled = false;
                btnWriteCalibratePars.IsEnabled = false;
                btnRestoreDefault.IsEnabled = false;
                btnCalibrate.IsEnabled = false;
                btnLineTest.IsEnabled = false;
                btnHeighReflectCalibrate.IsEnabled = false;
                btnWrtieSN.IsEnabled = false;
                btnReadBaseInfo.IsEnabled = false;
                tbPrecisionTest.IsEnabled = false;
                btnReadFpgaInfo.IsEnabled = false;
            }
            else if (cmdMode == 2)
            {
                cmbCmuModes.IsEnabled = false;
                btnConnect.IsEnabled = false;
                btnDisconnect.IsEnabled = true;
                btnUpload.IsEnabled = true;
                btnDownLoad.IsEnabled = true;
                // Start and Stop are enabled only when cmuMode is 0. For cmuMode 1 they stay
                // disabled even while connected.
                if (cmuMode == 0)
                {
                    btnStart.IsEnabled = true;
                    btnStop.IsEnabled = true;
                }
                else
                {
                    btnStart.IsEnabled = false;
                    btnStop.IsEnabled = false;
                }
                    
                // The profile scan and both diagnose buttons are enabled together with the rest of
                // the connected layout, whatever cmuMode is.
                btnScanProfile.IsEnabled = true;
                btnScanProfile.Content = "扫描轮廓";
                sbiState.Content = "已连接";
                btnStartDiagnose.IsEnabled = true;
                btnStopDiagnose.IsEnabled = true;
                btnStartTest.IsEnabled = true;
                btnAngCalibrate.IsEnabled = true;
                btnDisCalibrate.IsEnabled = true;
                btnReadCalibratePars.IsEnabled = true;
                btnWriteCalibratePars.IsEnabled = true;
                btnRestoreDefault.IsEnabled = true;
                btnCalibrate.IsEnabled = true;
                btnLineTest.IsEnabled = true;
                btnHeighReflectCalibrate.IsEnabled = true;
                btnWrtieSN.IsEnabled = true;
                btnReadBaseInfo.IsEnabled = true;
                tbPrecisionTest.IsEnabled = true;
                // For CD models, reading FPGA info stays disabled even when connected.
                btnReadFpgaInfo.IsEnabled = false;
            }
            else if (cmdMode == 30)
            {
                // btnScanProfile is not disabled here, so while cmdMode is 30 it stays usable and
                // is relabelled as the stop-scan control. cmdMode 2 and values below 2 restore the
                // "扫描轮廓" label.
                btnConnect.IsEnabled = false;
                btnDisconnect.IsEnabled = false;
                btnUpload.IsEnabled = false;
                btnDownLoad.IsEnabled = false;
                btnStart.IsEnabled = false;
                btnStop.IsEnabled = false;
                btnScanProfile.Content = "停止扫描";
                btnStartDiagnose.IsEnabled = false;
                btnStopDiagnose.IsEnabled = false;
                btnStartTest.IsEnabled = false;
                btnAngCalibrate.IsEnabled = false;
                btnDisCalibrate.IsEnabled = false;
                btnReadCalibratePars.IsEnabled = false;
                btnWriteCalibratePars.IsEnabled = false;
                btnRestoreDefault.IsEnabled = false;
                btnCalibrate.IsEnabled = false;
                btnLineTest.IsEnabled = false;
                btnHeighReflectCalibrate.IsEnabled = false;
                btnWrtieSN.IsEnabled = false;
                btnReadBaseInfo.IsEnabled = false;
                tbPrecisionTest.IsEnabled = false;
            }
            else if (cmdMode == 35 || cmdMode == 36)
            {
                // Diagnosis states 35 and 36 leave only btnStopDiagnose enabled.
                btnConnect.IsEnabled = false;
                // The diagnosis states leave btnScanProfile and sbiState untouched, so they keep
                // whatever the previous layout gave them.
                btnDisconnect.IsEnabled = false;
                btnUpload.IsEnabled = false;
                btnDownLoad.IsEnabled = false;
                btnStart.IsEnabled = false;
                btnStop.IsEnabled = false;
                btnStartDiagnose.IsEnabled = false;
                btnStopDiagnose.IsEnabled = true;
                btnStartTest.IsEnabled = false;
                btnAngCalibrate.IsEnabled = false;
                btnDisCalibrate.IsEnabled = false;
                btnReadCalibratePars.IsEnabled = false;
                btnWriteCalibratePars.IsEnabled = false;
                btnRestoreDefault.IsEnabled = false;
                btnCalibrate.IsEnabled = false;
                btnLineTest.IsEnabled = false;
                btnHeighReflectCalibrate.IsEnabled = false;
                btnWrtieSN.IsEnabled = false;
                btnReadBaseInfo.IsEnabled = false;
                tbPrecisionTest.IsEnabled = false;
            }
            else if (cmdMode == 42)
            {
                // This resembles the disconnected layout, but cmbCmuModes, btnScanProfile, both
                // diagnose buttons, btnWrtieSN, btnReadBaseInfo and btnReadFpgaInfo keep their
                // previous state.
                btnConnect.IsEnabled = true;
                btnDisconnect.IsEnabled = false;
                btnUpload.IsEnabled = false;
                btnDownLoad.IsEnabled = false;
                btnStart.IsEnabled = false;
                btnStop.IsEnabled = false;
                sbiState.Content = "未连接";
                btnStartTest.IsEnabled = false;
                btnAngCalibrate.IsEnabled = false;
                btnDisCalibrate.IsEnabled = false;
                btnReadCalibratePars.IsEnabled = false;
                btnWriteCalibratePars.IsEnabled = false;
                btnRestoreDefault.IsEnabled = false;
                btnCalibrate.IsEnabled = false;
                btnLineTest.IsEnabled = false;
                btnHeighReflectCalibrate.IsEnabled = false;
                tbPrecisionTest.IsEnabled = false;
            }
            else if (cmdMode == 43)
            {
            }
            else if (cmdMode == 50)
            {
                // As in the CE layout, cmdMode 50 leaves only btnStop enabled. Here btnScanProfile
                // is also disabled, and sbiState is left unchanged instead of being set to 已连接.
                btnConnect.IsEnabled = false;
                btnDisconnect.IsEnabled = false;
                btnUpload.IsEnabled = false;
                btnDownLoad.IsEnabled = false;
                btnStart.IsEnabled = false;
                btnStop.IsEnabled = true;
                btnScanProfile.IsEnabled = false;
                btnStartDiagnose.IsEnabled = false;
                btnStopDiagnose.IsEnabled = false;
                btnStartTest.IsEnabled = false;
                btnAngCalibrate.IsEnabled = false;
                btnDisCalibrate.IsEnabled = false;
                btnReadCalibratePars.IsEnabled = false;
                btnWriteCalibratePars.IsEnabled = false;
                btnRestoreDefault.IsEnabled = false;
                btnCalibrate.IsEnabled = false;
                btnLineTest.IsEnabled = false;
                btnHeighReflectCalibrate.IsEnabled = false;
                btnWrtieSN.IsEnabled = false;
                btnReadBaseInfo.IsEnabled = false;
                tbPrecisionTest.IsEnabled = false;
            }
            else
            {
                // This covers any other cmdMode. Everything listed is disabled, while sbiState,
                // cmbCmuModes and btnReadFpgaInfo keep their previous values.
                btnConnect.IsEnabled = false;
                // This final branch also catches cmdMode 64 for CD models, since InitToolsCD has
                // no branch of its own for it.
                btnDisconnect.IsEnabled = false;
                btnUpload.IsEnabled = false;
                btnDownLoad.IsEnabled = false;
                btnStart.IsEnabled = false;
                btnStop.IsEnabled = false;
                btnScanProfile.IsEnabled = false;
                btnStartDiagnose.IsEnabled = false;
                btnStopDiagnose.IsEnabled = false;
                btnStartTest.IsEnabled = false;
                btnAngCalibrate.IsEnabled = false;
                btnDisCalibrate.IsEnabled = false;
                btnReadCalibratePars.IsEnabled = false;
                btnWriteCalibratePars.IsEnabled = false;
                btnRestoreDefault.IsEnabled = false;
                btnCalibrate.IsEnabled = false;
                btnLineTest.IsEnabled = false;
                btnHeighReflectCalibrate.IsEnabled = false;
                btnWrtieSN.IsEnabled = false;
                btnReadBaseInfo.IsEnabled = false;
                tbPrecisionTest.IsEnabled = false;
            }
        }
    }
}
