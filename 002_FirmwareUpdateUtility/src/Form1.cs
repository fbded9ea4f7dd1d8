/*
 * Drives a firmware check and update window for a dock. Values read from setting.ini supply
 * expected version strings, and the two buttons run external command-line tools whose text output
 * is parsed with string searches and regular expressions. Each check method clears its status
 * fields, runs a tool through RunProcessAndGetOutput, adds the found version to the list view,
 * appends an expected-actual pair to FileLog and sets its field to PASS or FAIL. Autotest and
 * UpdateButton_Click first animate the progress bar on a worker task and then continue on the UI
 * thread, so the tool calls that follow block the window while they run. The string fields are
 * state shared between methods: NEED, NEEDUSB2 and the UPDATE fields carry results from one step
 * to the next, and UpdateBtn decides whether UnLockAllButtons enables the update button.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Microsoft.Win32;
using System.Threading;
using System.Drawing.Printing;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Drawing.Text;

namespace FirmwareUpdateUtility
{
    public partial class Form1 : Form
    {
        const int DebounceTimeInSeconds = 5;
        /// <summary>
        /// Builds the controls and loads setting.ini before anything else, so a missing file throws
        /// here and the window is never shown. It then sets the start image and writes a blue
        /// prompt into the log box.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            LoadSettings();
            pictureBox1.Image = FWUpdate.Properties.Resources.update;
            richTextBox1.SelectionColor = System.Drawing.Color.Blue;
            // Assigning SelectedText inserts text at the caret in the SelectionColor set just
            // before it. The other methods use the same pair of steps to write red error lines.
            richTextBox1.SelectedText = "Please make sure the dock has been inserted!\r\n\n";

            // Manual placement centres the form in the primary screen's working area. For example,
            // a 1920x1040 working area and an 800x600 form give the location (560, 220).
            StartPosition = FormStartPosition.Manual;
            Location = new Point(
                (Screen.PrimaryScreen.WorkingArea.Width - Width) / 2,
                (Screen.PrimaryScreen.WorkingArea.Height - Height) / 2
            );
        }
        private string deviceId = "";
        private string TBTSetting = "";
        private string TBTFSetting = "";
        /// <summary>
        /// Each check field starts as PASS, is cleared to an empty string at the start of its check
        /// method, and is then set to PASS or FAIL. Autotest requires every one of its thirteen
        /// check fields to equal PASS exactly.
        /// </summary>
        private string TBTcheck = "PASS";
        private string TBTup = "PASS";
        private string TBTVcheck = "PASS";
        private string TBTNcheck = "PASS";
        /// <summary>
        /// The Setting fields hold the expected versions from setting.ini. Apart from the few keys
        /// LoadSettings trims, they keep any spaces around the value, and the checks compare them
        /// with the extracted version by exact string equality.
        /// </summary>
        private string USB1Setting = "";
        private string USB2Setting = "";
        private string USB3Setting = "";
        private string USB1check = "PASS";
        private string USB2check = "PASS";
        private string USB3check = "PASS";
        private string PDSetting = "";
        private string PDcheck = "PASS";
        private string HdmiSetting = "";
        private string HDMIcheck = "PASS";
        private string DPcheck = "PASS";
        private string DMCSetting = "";
        private string DMCcheck = "PASS";
        private string AUDIOSetting = "";
        private string AUDIOcheck = "PASS";
        private string LANSetting = "";
        private string LANcheck = "PASS";
        private string SDSetting = "";
        private string SDcheck = "PASS";
        /// <summary>
        /// NEED holds the message printed after a version check. FWCheck sets it when any version
        /// differs, and each successful update method clears it.
        /// </summary>
        private string NEED = "";
        /// <summary>
        /// NEEDUSB2 starts as YES. RUNUSB sets it to NO after a successful hub update, which makes
        /// RUNUSB1 report the second hub as passed without running the tool again.
        /// </summary>
        private string NEEDUSB2 = "YES";
        private string UPDATEUSB1 = "";
        private string UPDATEUSB2 = "";
        private string UPDATEPD = "";
        /// <summary>
        /// UpdateBtn is compared with "1" in UnLockAllButtons. Its value comes from the
        /// UpdateButton key, and TBTCheck sets it to "1" after reading a version.
        /// </summary>
        private string UpdateBtn = "";
        private string status = "";
        private string result = "";
        /// <summary>
        /// FileLog collects one expected-actual| segment per check, for example "1234-1235|".
        /// Autotest writes it into result.log and then empties it so the next run starts fresh.
        /// </summary>
        private string FileLog = "";
        private string FileLog1 = "";
        private string DebugLog = "";
        private string DebugLog1 = "";
        /// <summary>
        /// When AutoTestSetting equals "1", Autotest closes the application right after writing
        /// result.log.
        /// </summary>
        private string AutoTestSetting = "";
        private string SN = "";
        private string macAddress = "";
        private string PDConnected = "NO";
        DateTime lastDisconnectedTime = DateTime.MinValue;
        private int PDTime = 0;
        /// <summary>
        /// Sets the bar from any thread. A worker-thread call re-enters through Invoke, which
        /// blocks the caller until the UI thread has run this same method with the same value. The
        /// value must lie within the bar's range or the setter throws.
        /// </summary>
        private void UpdateProgressBar(int value)
        {
            if (progressBar.InvokeRequired)
            {
                progressBar.Invoke(new Action<int>(UpdateProgressBar), new object[] { value });
            }
            else
            {
                progressBar.Value = value;
            }
        }

        /// <summary>
        /// Reads setting.ini line by line and uses only lines that split into exactly two parts on
        /// '='. A value that itself contains '=', or a line without one, is therefore ignored. Keys
        /// are trimmed and matched case-sensitively, unknown keys are skipped, and a repeated key
        /// keeps its last value. Only the PROJECT_NAME, UpdateButton and AutoTest values are
        /// trimmed, so "USB1 = 1234" stores " 1234", which never equals an extracted "1234".
        /// </summary>
        private void LoadSettings()
        {
            // 读取配置文件中的设定
            var lines = File.ReadAllLines("setting.ini");
            foreach (var line in lines)
            {
                var parts = line.Split('=');
                if (parts.Length == 2)
                {
                    switch (parts[0].Trim())
                    {
                        case "PROJECT_NAME":
                            this.Text = parts[1].Trim();
                            break;
                        case "UpdateButton":
                            UpdateBtn = parts[1].Trim();
                            break;


                        case "TBT":
                            TBTSetting = parts[1];
                            break;
                        case "TBTF":
                            TBTFSetting = parts[1];
                            break;


                        case "USB1":
                            USB1Setting = parts[1];
                            break;
                        case "USB2":
                            USB2Setting = parts[1];
                            break;
                        case "USB3":
                            USB3Setting = parts[1];
                            break;


                        case "HDMI":
                            HdmiSetting = parts[1];
                            break;
                        case "DMC":
                            DMCSetting = parts[1];
                            break;
                        case "AutoTest":
                            AutoTestSetting = parts[1].Trim();
                            break;
                        case "PD":
                            PDSetting = parts[1];
                            break;


                        case "AUDIO":
                            AUDIOSetting = parts[1];
                            break;
                        case "LAN":
                            LANSetting = parts[1];
                            break;
                        case "SDCard":
                            SDSetting = parts[1];
                            break;


                    }
                }
            }
            // The update button starts disabled whatever UpdateButton says. It is enabled only
            // later, by UnLockAllButtons.
            updateButton.Enabled = false;
        }
        private void updateButton_MouseEnter(object sender, EventArgs e)
        {
            //光棒颜色
            updateButton.BackColor = Color.LightBlue;
        }

        /// <summary>
        /// Restores both colours after the hover colour set on MouseEnter. The background becomes
        /// Control rather than the ControlLight colour the designer starts with.
        /// </summary>
        private void updateButton_MouseLeave(object sender, EventArgs e)
        {
            //恢复颜色
            updateButton.BackColor = SystemColors.Control;
            updateButton.ForeColor = SystemColors.ControlText;
        }
        private void checkButton_MouseEnter(object sender, EventArgs e)
        {
            //光棒颜色
            checkButton.BackColor = Color.LightBlue;
        }

        /// <summary>
        /// Same restore as for the update button: the background returns to Control, not to the
        /// designer's ControlLight.
        /// </summary>
        private void checkButton_MouseLeave(object sender, EventArgs e)
        {
            //恢复颜色
            checkButton.BackColor = SystemColors.Control;
            checkButton.ForeColor = SystemColors.ControlText;
        }
        private void LockAllButtons()
        {
            checkButton.Enabled = false;   // Lock get version button                 
            updateButton.Enabled = false;  // Lock update button           
        }
        /// <summary>
        /// The check button is always re-enabled. The update button is enabled only when UpdateBtn
        /// is exactly "1"; any other value, including an empty one, leaves it disabled.
        /// </summary>
        private void UnLockAllButtons()
        {
            checkButton.Enabled = true;   // UnLock get version button
            if (UpdateBtn == "1")
            {
                updateButton.Enabled = true;
            }
            else
            {
                updateButton.Enabled = false;
            }
        }
        /// <summary>
        /// Appends one line to the log box. When called from a non-UI thread, it starts a new
        /// highest-priority thread that calls Invoke, so the caller returns without waiting and the
        /// line is added later on the UI thread. From the UI thread it appends at once, with a
        /// trailing newline.
        /// </summary>
        private void AddLog(string log)
        {
            if (richTextBox1.InvokeRequired)
            {
                Thread thread = new Thread(() =>
                {
                    richTextBox1.Invoke(new Action<string>(AddLog), new object[] { log });
                });
                thread.Priority = ThreadPriority.Highest;
                thread.Start();
            }
            else
            {
                richTextBox1.AppendText(log + Environment.NewLine);
            }
        }
        /// <summary>
        /// Overwrites result.log in the working directory on each call, because append is false.
        /// The first line is the pass or fail word and the second is the details string built by
        /// Autotest.
        /// </summary>
        static void WriteResultLog(string result, string details)
        {
            // Open the file for writing
            using (StreamWriter writer = new StreamWriter("result.log", false))
            {
                writer.WriteLine(result);
                writer.WriteLine(details);
            }
        }
        /// <summary>
        /// Asks the hub tool with /i whether its driver is present. Only when the output reports
        /// No_Driver_Error does it run the tool again with /a to install it. Install_Failed in that
        /// output marks both hub update flags as Fail and logs the failure; any other install
        /// output returns with the flags unchanged.
        /// </summary>
        private void VLIDRVCheck()
        {
            Debug.WriteLine("VLI DRIVER CHECK");
            string filePath = "HUBIspTool_Console.exe";
            string arguments = @"/i";

            string output = RunProcessAndGetOutput(filePath, arguments);
            DebugLog1 += "VLI DRIVER CHECK\n";
            DebugLog1 += output + "\n";
            if (output.Contains("No_Driver_Error"))
            {
                string filePath4 = "HUBIspTool_Console.exe";
                string arguments4 = "/a";
                string output4 = RunProcessAndGetOutput(filePath4, arguments4);
                if (output4.Contains("Install_Failed"))
                {
                    AddLog("USB HUB Driver Install Failed");
                    AddLog("");
                    FileLog1 += "\n";
                    FileLog1 += "\n";
                    FileLog1 += "USB HUB Driver Install Failed\n";
                    UPDATEUSB1 = "Fail";
                    UPDATEUSB2 = "Fail";
                }
                else
                {

                    return;
                }

            }
        }
        /// <summary>
        /// Runs the hub update with /u and judges success only by the Update_Success text in
        /// standard output; the exit code is never read. On success it also clears NEED and sets
        /// NEEDUSB2 to NO, so a following RUNUSB1 logs success for the second hub without starting
        /// the tool again.
        /// </summary>
        private void RUNUSB()
        {

            string filePath = "HUBIspTool_Console.exe";
            string arguments = @"/u";

            string output = RunProcessAndGetOutput(filePath, arguments);
            DebugLog1 += output + "\n";
            // Check if the update was successful
            if (output.Contains("Update_Success"))
            {
                AddLog("");
                AddLog("USB HUB FW update ended successfully");
                AddLog("");
                FileLog1 += "\n";
                FileLog1 += "\n";
                FileLog1 += "USB HUB FW update ended successfully\n";
                UPDATEUSB1 = "Pass";
                NEEDUSB2 = "NO";
                NEED = "";
            }
            else
            {
                AddLog("");
                AddLog("USB HUB FW Update Fail");
                AddLog("");
                FileLog1 += "\n";
                FileLog1 += "USB HUB FW Update Fail\n";
                UPDATEUSB1 = "Fail";
            }

        }
        /// <summary>
        /// Second hub step, whose outcome lands in UPDATEUSB2 and depends on NEEDUSB2. YES runs the
        /// same /u update and parses it like RUNUSB, while NO records a success without calling the
        /// tool. Any other value is treated as a failure.
        /// </summary>
        private void RUNUSB1()
        {
            if (NEEDUSB2 == "YES")
            {
                string filePath = "HUBIspTool_Console.exe";
                string arguments = @"/u";

                string output = RunProcessAndGetOutput(filePath, arguments);
                DebugLog1 += output + "\n";

                if (output.Contains("Update_Success"))
                {
                    AddLog("");
                    AddLog("USB HUB FW update ended successfully");
                    AddLog("");
                    FileLog1 += "\n";
                    FileLog1 += "\n";
                    FileLog1 += "USB HUB FW update ended successfully\n";
                    NEED = "";
                    UPDATEUSB2 = "Pass";
                }
                else
                {
                    AddLog("");
                    AddLog("USB HUB FW Update Fail");
                    AddLog("");
                    FileLog1 += "\n";
                    FileLog1 += "USB HUB FW Update Fail\n";
                    UPDATEUSB2 = "Fail";
                }
            }
            else if (NEEDUSB2 == "NO")
            {
                AddLog("");
                AddLog("USB HUB FW update ended successfully");
                AddLog("");
                FileLog1 += "\n";
                FileLog1 += "\n";
                FileLog1 += "USB HUB FW update ended successfully\n";
                NEED = "";
                UPDATEUSB2 = "Pass";

            }
            else
            {
                AddLog("");
                AddLog("USB HUB FW Update Fail");
                AddLog("");
                FileLog1 += "\n";
                FileLog1 += "USB HUB FW Update Fail\n";
                UPDATEUSB2 = "Fail";
            }
        }
        /// <summary>
        /// Runs up.bat up to three times, until its output contains Update Succeed!. A miss is
        /// turned into an exception so it shares the catch path with launch errors from
        /// RunProcessAndGetOutput. Each caught attempt counts once and waits two seconds unless it
        /// was the last, so three misses cost two waits, about four seconds, plus the runs
        /// themselves. Success returns at once, so the block after the loop runs only after all
        /// three attempts failed.
        /// </summary>
        private void RUNPD()
        {
            string filePath = "up.bat"; // Path to the batch file
            string arguments = ""; // Add any necessary arguments for the batch file
            int maxRetries = 3; // 最大重試次數
            int retryCount = 0;
            bool success = false;
            while (retryCount < maxRetries && !success)
            {
                try
                {
                    string output = RunProcessAndGetOutput(filePath, arguments);
                    DebugLog1 += output + "\n";

                    if (output.Contains("Update Succeed!"))
                    {
                        // The logged version is the fixed target text, not a value read from the
                        // tool output.
                        AddLog("PD & HDMI FW version:\t00.09.20_3.1.5_31.2.0_1S.3638_v25");
                        AddLog("");
                        AddLog("PD&HDMI FW is update Succeed");
                        AddLog("");
                        FileLog1 += "\n";
                        FileLog1 += "\n";
                        FileLog1 += "PD & HDMI FW version:\t00.09.20_3.1.5_31.2.0_1S.3638_v25\n";
                        FileLog1 += "PD&HDMI FW is update Succeed\n";
                        UPDATEPD = "Pass";
                        NEED = "";
                        success = true; // 成功，跳出循环
                        return;
                    }
                    else
                    {
                        Debug.WriteLine("FWU.exe未知的失敗");
                        DebugLog1 += "FWU.exe未知的失敗\n";
                        // 抛出异常，以便進行重試
                        throw new Exception("外部程式執行失敗，錯誤訊息");
                    }
                }
                catch (Exception ex)
                {
                    retryCount++;
                    Debug.WriteLine($"AG9411 update執行失敗，第 {retryCount} 次重試。錯誤訊息：{ex.Message}");
                    DebugLog1 += $"AG9411 update執行失敗，第 {retryCount} 次重試。錯誤訊息：{ex.Message}\n";
                    if (retryCount < maxRetries)
                    {
                        Thread.Sleep(2000); // 等待兩秒後重試
                    }
                }
            }
            if (!success)
            {
                AddLog("");
                AddLog("PD FW Update Fail");
                AddLog("");
                FileLog1 += "\n";
                FileLog1 += "PD FW Update Fail\n";
                // This flag uses the spelling Failed, while the hub flags use Fail, so any
                // comparison must match the exact word.
                UPDATEPD = "Failed";

                Debug.WriteLine("AG9411 update執行失敗，已達到最大重試次數。");
                DebugLog1 += "AG9411 update執行失敗，已達到最大重試次數。\n";
            }

        }
        /// <summary>
        /// Reads the TBT version from the GetTopology output as the first run of two hex pairs,
        /// like AB.CD, behind the lookbehind. Every version it finds is reported as a forced
        /// upgrade to the TBT setting: it records target-version in FileLog, sets TBTcheck to FAIL,
        /// and sets UpdateBtn to "1" so the update button is enabled when Autotest later unlocks
        /// the buttons.
        /// </summary>
        private void TBTCheck()
        {
            TBTcheck = "";
            TBTVcheck = "";
            TBTNcheck = "";
            {
                string filePath = "fwupdatecmd.exe";
                string arguments = "GetTopology";

                string output = RunProcessAndGetOutput(filePath, arguments);

                // Extract the version from the output
                string pattern = @"(?<=[True|False]\s+)[A-F0-9]{2}\.[A-F0-9]{2}";
                Match match = Regex.Match(output, pattern);
                if (match.Success)
                {

                    ListViewItem newItem = new ListViewItem("TBT");
                    newItem.SubItems.Add(match.Value ?? "");
                    listView1.Items.Add(newItem);
                    Debug.WriteLine(match.Value ?? "");

                    AddLog("TBT FW Version = " + match.Value + " [Force upgrade to " + TBTSetting + "]\n");
                    FileLog += TBTSetting + "-" + match.Value + "|";
                    TBTcheck = "FAIL";
                    UpdateBtn = "1";
                }
                else
                {
                    // When nothing matches, the red error line is written straight into the box.
                    // This method must therefore run on the UI thread, as it does after the await
                    // in Autotest.
                    richTextBox1.SelectionColor = Color.Red;
                    richTextBox1.SelectedText = "Thunderbolt get version error !\r\n\n";
                    TBTcheck = "FAIL";
                    AddLog(output ?? "");
                }
            }

        }
        /// <summary>
        /// Runs the device firmware tool with the TBTF setting followed by /q; an empty TBTF
        /// setting leaves just " /q". Success is judged only by the text All matching devices were
        /// updated. The new version shown in the list comes from the File NVM version line; if that
        /// line is missing, match.Value is an empty string and the list row gets an empty version.
        /// </summary>
        private void TBTupdate()
        {
            TBTup = "";
            string filePath = "DeviceFWUTool.exe";
            string arguments = TBTFSetting + " /q";

            string output = RunProcessAndGetOutput(filePath, arguments);
            // The whole tool output is logged before parsing, and a null output becomes an empty
            // line.
            AddLog(output ?? "");
            string pattern = @"(?<=File\s+NVM\s+version\s+=\s+)[A-F0-9]{2}\.[A-F0-9]{2}";
            Match match = Regex.Match(output, pattern);


            // Check if the update was successful
            if (output.Contains("All matching devices were updated"))
            {
                // On success the buttons keep the locked state set by UpdateButton_Click; only the
                // failure branch re-enables the check button.
                richTextBox1.SelectionColor = Color.Black;
                richTextBox1.SelectedText = "Thunderbolt Firmware was updated successfully.";
                TBTup = "PASS";


                ListViewItem newItem = new ListViewItem("TBT");
                newItem.SubItems.Add(match.Value ?? "");
                listView1.Items.Add(newItem);
            }
            else
            {
                richTextBox1.SelectionColor = Color.Red;
                richTextBox1.SelectedText = "Thunderbolt Firmware was updated Fail\n";
                // This second SelectedText assignment lands after the first, because the caret
                // ends behind the text just inserted.
                richTextBox1.SelectedText = "Please try again.";
                TBTup = "FAIL";
                checkButton.Enabled = true;
            }
        }

        /// <summary>
        /// One run of fw_check.bat yields two versions. The DMC version follows "Application
        /// Version : dm." and the PD version follows "nb.", each inside an Image-0 block reported
        /// as VALID (0x1); for example "dm.1.2.3" gives "1.2.3". Both values go to the list and to
        /// FileLog as setting-version pairs and are compared with DMCSetting and PDSetting by exact
        /// equality.
        /// </summary>
        private void DMCCheck()
        {
            DMCcheck = "";
            PDcheck = "";
            {
                string filePath = "fw_check.bat";//DMC
                string arguments = "";

                string output = RunProcessAndGetOutput(filePath, arguments);

                // Extract the version from the output
                string pattern = @"(?<=Image-0 Status\s*:\s*VALID\s*\(0x1\)\s*Base Version\s*:\s*\d+\.\d+\.\d+\.\d+\s*Application Version\s*:\s*dm\.)\d+\.\d+.\d+\b";
                Regex regex = new Regex(pattern);
                Match match = regex.Match(output);
                if (match.Success)
                {
                    ListViewItem newItem = new ListViewItem("DMC");
                    newItem.SubItems.Add(match.Value ?? "");
                    listView1.Items.Add(newItem);
                    Debug.WriteLine(match.Value ?? "");
                    // Both branches log the same text and the same FileLog pair; only the flag
                    // differs, so the result is visible only through DMCcheck.
                    if ((DMCSetting ?? "") == (match.Value ?? ""))
                    {
                        AddLog("DMC FW Version = " + match.Value);
                        FileLog = FileLog + DMCSetting + "-" + match.Value + "|";
                        DMCcheck = "PASS";
                    }
                    else
                    {
                        AddLog("DMC FW Version = " + match.Value);
                        FileLog = FileLog + DMCSetting + "-" + match.Value + "|";
                        DMCcheck = "FAIL";
                    }
                }
                else
                {
                    // A DMC miss writes a red error line and then the raw tool output through
                    // AddLog. The PD miss below writes only its red line.
                    richTextBox1.SelectionColor = Color.Red;
                    richTextBox1.SelectedText = "DMC get version error !\r\n\n";
                    DMCcheck = "FAIL";
                    AddLog(output ?? "");
                }

                // Extract the version from the output
                string pattern1 = @"(?<=Image-0 Status\s+:\s+VALID\s+\(0x1\)\s+Base Version\s+:\s+\d+\.\d+\.\d+\.\d+\s+Application Version\s+:\s+nb\.)\d+\.\d+.\d+\b";
                Regex regex1 = new Regex(pattern1);
                Match match1 = regex1.Match(output);
                if (match1.Success)
                {
                    ListViewItem newItem = new ListViewItem("PD");
                    newItem.SubItems.Add(match1.Value ?? "");
                    listView1.Items.Add(newItem);
                    Debug.WriteLine(match1.Value ?? "");
                    if ((PDSetting ?? "") == (match1.Value ?? ""))
                    {
                        AddLog("PD FW Version = " + match1.Value);
                        FileLog = FileLog + PDSetting + "-" + match1.Value + "|";
                        PDcheck = "PASS";
                    }
                    else
                    {
                        AddLog("PD FW Version = " + match1.Value);
                        FileLog = FileLog + PDSetting + "-" + match1.Value + "|";
                        PDcheck = "FAIL";
                    }
                }
                else
                {
                    richTextBox1.SelectionColor = Color.Red;
                    richTextBox1.SelectedText = "PD get version error !\r\n\n";
                    PDcheck = "FAIL";
                }
            }
        }
        /// <summary>
        /// Lists hardware IDs containing 047D and reads the four hex digits after REV_ for two
        /// hubs: PID 8151 or 8152 fills USB1, and PID 8153 or 8154 fills USB2. For example,
        /// "...PID_8152&amp;REV_1234" gives "1234", which must equal the USB1 setting exactly for
        /// USB1check to be PASS.
        /// </summary>
        private void USBCheck()
        {
            USB1check = "";
            USB2check = "";
            {
                string filePath = "DEVCON.exe";
                string arguments = "hwids *047D*";

                string output = RunProcessAndGetOutput(filePath, arguments);

                // Extract the version from the output
                string pattern = @"(?<=USB\\VID_047D&PID_815[12]&REV_)[A-F0-9]{4}";
                Regex regex = new Regex(pattern);
                Match match = regex.Match(output);

                // Output the version
                if (match.Success)
                {
                    ListViewItem newItem = new ListViewItem("USB1");
                    newItem.SubItems.Add(match.Value ?? "");
                    listView1.Items.Add(newItem);
                    Debug.WriteLine(match.Value ?? "");
                    // Settings keep untrimmed whitespace, so a setting read as "1234 " with a
                    // trailing space never matches.
                    if ((USB1Setting ?? "") == (match.Value ?? ""))
                    {
                        AddLog("USB1 FW Version = " + match.Value);
                        FileLog = FileLog + USB1Setting + "-" + match.Value + "|";
                        USB1check = "PASS";
                    }
                    else
                    {
                        AddLog("USB1 FW Version = " + match.Value);
                        FileLog = FileLog + USB1Setting + "-" + match.Value + "|";
                        USB1check = "FAIL";
                    }
                }
                else
                {
                    // Only the first failed match appends the raw output; the USB2 miss below logs
                    // just its red line, so the output appears once.
                    richTextBox1.SelectionColor = Color.Red;
                    richTextBox1.SelectedText = "USB1 get version error !\r\n\n";
                    USB1check = "FAIL";
                    AddLog(output ?? "");
                }

                // Extract the version from the output
                string pattern1 = @"(?<=USB\\VID_047D&PID_815[34]&REV_)[A-F0-9]{4}";
                Regex regex1 = new Regex(pattern1);
                Match match1 = regex1.Match(output);

                // Output the version
                if (match1.Success)
                {
                    ListViewItem newItem = new ListViewItem("USB2");
                    newItem.SubItems.Add(match1.Value ?? "");
                    listView1.Items.Add(newItem);
                    Debug.WriteLine(match1.Value ?? "");
                    if ((USB2Setting ?? "") == (match1.Value ?? ""))
                    {
                        AddLog("USB2 FW Version = " + match1.Value);
                        FileLog = FileLog + USB2Setting + "-" + match1.Value + "|";
                        USB2check = "PASS";
                    }
                    else
                    {
                        AddLog("USB2 FW Version = " + match1.Value);
                        FileLog = FileLog + USB2Setting + "-" + match1.Value + "|";
                        USB2check = "FAIL";
                    }
                }
                else
                {
                    richTextBox1.SelectionColor = Color.Red;
                    richTextBox1.SelectedText = "USB2 get version error !\r\n\n";
                    USB2check = "FAIL";
                }
            }



        }
        /// <summary>
        /// Same two-pattern scan as USBCheck, on hardware IDs containing 0BDA. PID 4E65 gives the
        /// Audio row and PID 8156 gives the LAN row, each compared with its own setting. Each
        /// Regex.Match keeps only its first hit, so a second device with the same ID is ignored.
        /// </summary>
        private void AUDIOLANCheck()
        {
            AUDIOcheck = "";
            LANcheck = "";
            {
                string filePath = "DEVCON.exe";
                string arguments = "hwids *0BDA*";

                string output = RunProcessAndGetOutput(filePath, arguments);

                // Extract the version from the output
                string pattern = @"(?<=USB\\VID_0BDA&PID_4E65&REV_)[A-F0-9]{4}";
                Regex regex = new Regex(pattern);
                Match match = regex.Match(output);

                // Output the version
                if (match.Success)
                {
                    ListViewItem newItem = new ListViewItem("Audio");
                    newItem.SubItems.Add(match.Value ?? "");
                    listView1.Items.Add(newItem);
                    Debug.WriteLine(match.Value ?? "");
                    if ((AUDIOSetting ?? "") == (match.Value ?? ""))
                    {
                        AddLog("AUDIO FW Version = " + match.Value);
                        FileLog = FileLog + AUDIOSetting + "-" + match.Value + "|";
                        AUDIOcheck = "PASS";
                    }
                    else
                    {
                        AddLog("AUDIO FW Version = " + match.Value);
                        FileLog = FileLog + AUDIOSetting + "-" + match.Value + "|";
                        AUDIOcheck = "FAIL";
                    }
                }
                else
                {
                    richTextBox1.SelectionColor = Color.Red;
                    richTextBox1.SelectedText = "AUDIO get version error !\r\n\n";
                    AUDIOcheck = "FAIL";
                    AddLog(output ?? "");
                }

                // Extract the version from the output
                string pattern1 = @"(?<=USB\\VID_0BDA&PID_8156&REV_)[A-F0-9]{4}";
                Regex regex1 = new Regex(pattern1);
                Match match1 = regex1.Match(output);

                // Output the version
                if (match1.Success)
                {
                    ListViewItem newItem = new ListViewItem("LAN");
                    newItem.SubItems.Add(match1.Value ?? "");
                    listView1.Items.Add(newItem);
                    Debug.WriteLine(match1.Value ?? "");
                    if ((LANSetting ?? "") == (match1.Value ?? ""))
                    {
                        AddLog("LAN FW Version = " + match1.Value);
                        FileLog = FileLog + LANSetting + "-" + match1.Value + "|";
                        LANcheck = "PASS";
                    }
                    else
                    {
                        AddLog("LAN FW Version = " + match1.Value);
                        FileLog = FileLog + LANSetting + "-" + match1.Value + "|";
                        LANcheck = "FAIL";
                    }
                }
                else
                {
                    richTextBox1.SelectionColor = Color.Red;
                    richTextBox1.SelectedText = "LAN get version error !\r\n\n";
                    LANcheck = "FAIL";
                }
            }



        }
        /// <summary>
        /// The filter *0764* matches any hardware ID containing 0764, which includes the PID_0764
        /// the pattern looks for. The REV digits after it are compared with the SDCard setting.
        /// </summary>
        private void SDCheck()
        {
            SDcheck = "";
            {
                string filePath = "DEVCON.exe";
                string arguments = "hwids *0764*";

                string output = RunProcessAndGetOutput(filePath, arguments);

                // Extract the version from the output
                string pattern = @"(?<=USB\\VID_05E3&PID_0764&REV_)[A-F0-9]{4}";
                Regex regex = new Regex(pattern);
                Match match = regex.Match(output);

                // Output the version
                if (match.Success)
                {
                    ListViewItem newItem = new ListViewItem("SD Card Reader");
                    newItem.SubItems.Add(match.Value ?? "");
                    listView1.Items.Add(newItem);
                    Debug.WriteLine(match.Value ?? "");
                    if ((SDSetting ?? "") == (match.Value ?? ""))
                    {
                        AddLog("SD Card Reader FW Version = " + match.Value);
                        FileLog = FileLog + SDSetting + "-" + match.Value + "|";
                        SDcheck = "PASS";
                    }
                    else
                    {
                        AddLog("SD Card Reader FW Version = " + match.Value);
                        FileLog = FileLog + SDSetting + "-" + match.Value + "|";
                        SDcheck = "FAIL";
                    }
                }
                else
                {
                    richTextBox1.SelectionColor = Color.Red;
                    richTextBox1.SelectedText = "SD Card Reader get version error !\r\n\n";
                    SDcheck = "FAIL";
                    AddLog(output ?? "");
                }
            }



        }
        /// <summary>
        /// Follows the same single-device steps as SDCheck for the PID_5801 ID, with its own list
        /// label, and compares the result with the USB3 setting.
        /// </summary>
        private void USB3Check()
        {
            USB3check = "";
            {
                string filePath = "DEVCON.exe";
                string arguments = "hwids *5801*";

                string output = RunProcessAndGetOutput(filePath, arguments);

                // Extract the version from the output
                string pattern = @"(?<=USB\\VID_1D5C&PID_5801&REV_)[A-F0-9]{4}";
                Regex regex = new Regex(pattern);
                Match match = regex.Match(output);

                // Output the version
                if (match.Success)
                {
                    ListViewItem newItem = new ListViewItem("FL5801");
                    newItem.SubItems.Add(match.Value ?? "");
                    listView1.Items.Add(newItem);
                    Debug.WriteLine(match.Value ?? "");
                    if ((USB3Setting ?? "") == (match.Value ?? ""))
                    {
                        AddLog("FL5801 FW Version = " + match.Value);
                        FileLog = FileLog + USB3Setting + "-" + match.Value + "|";
                        USB3check = "PASS";
                    }
                    else
                    {
                        AddLog("FL5801 FW Version = " + match.Value);
                        FileLog = FileLog + USB3Setting + "-" + match.Value + "|";
                        USB3check = "FAIL";
                    }
                }
                else
                {
                    richTextBox1.SelectionColor = Color.Red;
                    richTextBox1.SelectedText = "FL5801 get version error !\r\n\n";
                    USB3check = "FAIL";
                    AddLog(output ?? "");
                }
            }



        }
        /// <summary>
        /// Logs fixed dock identity lines with the SN and MAC fields, then reads versions from two
        /// tools: the hub tool lists both hubs and the PD tool reports one combined version. Each
        /// version is compared with a fixed expected string, and a difference adds a Need-upgrade
        /// note and sets NEED, which is printed in the closing summary. The buttons are locked at
        /// the start and unlocked only on the two PD-tool branches. Output with neither the
        /// no-device text nor the version prefix leaves them locked.
        /// </summary>
        private void FWCheck()
        {
            // A placeholder row is added before any real data, and the list is not cleared here.
            ListViewItem newItem = new ListViewItem("Device2");
            newItem.SubItems.Add("Version2");
            listView1.Items.Add(newItem);
            LockAllButtons();

            AddLog("");
            AddLog("Dock Name = Evritra Legion Go Dock");

            AddLog("Model NO. :DUD9120A1");
            AddLog("SN = " + SN);
            AddLog("Dock FW version = 1.0.2");
            AddLog("MAC address = " + macAddress);
            FileLog += "Dock Name = Evritra Legion Go Dock\n";

            FileLog += "Model NO. :DUD9120A1\n";
            FileLog = FileLog + "SN = " + SN + "\n";
            FileLog += "Dock FW version = 1.0.2\n";
            FileLog = FileLog + "MAC address = " + macAddress + "\n";

            string filePath = "HUBIspTool_Console.exe";
            string arguments = @"/i";

            string output = RunProcessAndGetOutput(filePath, arguments);
            DebugLog = DebugLog + output + "\n";
            // Hub versions are read only when the output contains 2 devices found:. With one hub
            // or none, both hub blocks are skipped without any log line.
            if (output.Contains("2 devices found:"))
            {
                // The PID regex finds the first hub, and the version is taken from the first FW
                // Version = after that position. This relies on the tool printing each hub's
                // version after its ID.
                Match matchP = Regex.Match(output, @"V/PID = 17EF/10D[89]");
                int indexP = matchP.Success ? matchP.Index : -1;  // Find the index where PID is found
                if (indexP != -1)
                {
                    // If "FW Version =" is not found, IndexOf returns -1 and no hub version is read.
                    indexP = output.IndexOf("FW Version =", indexP);

                    if (indexP != -1)
                    {
                        indexP += "FW Version =".Length;
                        // Up to five characters after the key are taken and trimmed, which drops
                        // the leading space: " 1234\n" is cut to " 1234" and trimmed to "1234".
                        // Math.Min keeps the end inside the string when the output is shorter.
                        int endIndexP = Math.Min(indexP + 5, output.Length); // Extract 5 characters after the key (filter space symbol) P      
                        string resultP = output.Substring(indexP, endIndexP - indexP).Trim();

                        if (resultP == "0844")
                        {
                            AddLog("USB HUB1 FW version:\t" + resultP + "\n");
                            // A matching first hub still sets NEEDUSB2 to YES, so RUNUSB1 runs the
                            // second update unless RUNUSB sets it to NO first.
                            NEEDUSB2 = "YES";
                            FileLog += "USB HUB1 FW version:\t" + resultP + "\n";
                        }
                        else
                        {
                            AddLog("USB HUB1 FW version:\t" + resultP + " [Need-upgrade to 0844]\n");
                            NEED = "Updates are necessary";
                            FileLog += "USB HUB1 FW version:\t" + resultP + " [Need-upgrade to 0844]\n";
                        }

                    }
                }
                // The second hub search starts again from the beginning of the output, not after
                // the first hub.
                Match matchP1 = Regex.Match(output, @"V/PID = 17EF/10D[AB]");
                int indexP1 = matchP1.Success ? matchP1.Index : -1;  // Find the index where PID is found
                if (indexP1 != -1)
                {
                    // Same rule as the first hub: a missing key gives -1 and no version is read.
                    indexP1 = output.IndexOf("FW Version =", indexP1);

                    if (indexP1 != -1)
                    {
                        indexP1 += "FW Version =".Length;
                        int endIndexP1 = Math.Min(indexP1 + 5, output.Length); // Extract 5 characters after the key (filter space symbol) P     
                        string resultP1 = output.Substring(indexP1, endIndexP1 - indexP1).Trim();

                        if (resultP1 == "05B3")
                        {
                            AddLog("USB HUB2 FW version:\t" + resultP1 + "\n");
                            FileLog += "USB HUB2 FW version:\t" + resultP1 + "\n";
                        }
                        else
                        {
                            AddLog("USB HUB2 FW version:\t" + resultP1 + " [Need-upgrade to 05B3]\n");
                            NEED = "Updates are necessary";
                            FileLog += "USB HUB2 FW version:\t" + resultP1 + " [Need-upgrade to 05B3]\n";
                            NEEDUSB2 = "YES";
                        }

                    }
                }
            }

            // The five-second pause blocks the calling thread before the PD tool runs; on the UI
            // thread the window does not respond during it.
            System.Threading.Thread.Sleep(5000);
            {
                string filePath1 = "FWU.exe";
                string arguments1 = " -p";
                string output1 = RunProcessAndGetOutput(filePath1, arguments1);
                DebugLog += output1 + "\n";
                // A no-device reply resets the MAC to all zeros, logs the identity lines again
                // with Dock not Found, shows the FAIL image and unlocks the buttons. FileLog gets
                // no trailing newline after that last line.
                if (output1.Contains("ERROR : No device found!"))
                {
                    macAddress = "00-00-00-00-00-00";
                    AddLog("");
                    AddLog("Dock Name = Evritra Legion Go Dock");
                    AddLog("Model NO. :DUD9120A1");
                    AddLog("Dock FW version = 1.0.2");
                    AddLog("Dock not Found");
                    FileLog += "Dock Name = Evritra Legion Go Dock\n";
                    FileLog += "Model NO. :DUD9120A1\n";
                    FileLog += "Dock FW version = 1.0.2\n";
                    FileLog += "Dock not Found";
                    pictureBox1.Image = FWUpdate.Properties.Resources.FAIL;
                    UnLockAllButtons();
                }
                else if (output1.Contains("AG9411_"))
                {
                    // The version is the 34 characters after the prefix, trimmed. The expected
                    // text is 33 characters long, so the extra character takes up a line break or
                    // space. If fewer than 34 characters follow the prefix, Substring throws
                    // ArgumentOutOfRangeException.
                    int indexV = output1.IndexOf("AG9411_") + "AG9411_".Length;
                    string resultV = output1.Substring(indexV, 34).Trim();

                    if (resultV == "00.09.20_3.1.5_31.2.0_1S.3638_v25")
                    {
                        AddLog("PD&HDMI FW version:\t" + resultV + "\n");
                        FileLog += "PD&HDMI FW version:\t" + resultV + "\n";
                        AddLog("");
                        AddLog(NEED ?? "");
                        AddLog("The firmware version check is complete.");
                        FileLog += "\n";
                        FileLog = FileLog + NEED + "\n";
                        FileLog += "The firmware version check is complete.\n";
                        UnLockAllButtons();
                    }
                    else
                    {
                        // Both branches end with the same summary and unlock; only the
                        // Need-upgrade note and NEED differ.
                        AddLog("PD&HDMI FW version:\t" + resultV + " [Need-upgrade to 00.09.20_3.1.5_31.2.0_1S.3638_v25]\n");
                        NEED = "Updates are necessary";
                        FileLog += "PD&HDMI FW version:\t" + resultV + " [Need-upgrade to 00.09.20_3.1.5_31.2.0_1S.3638_v25]\n";
                        AddLog("");
                        AddLog(NEED ?? "");
                        AddLog("The firmware version check is complete.");
                        FileLog += "\n";
                        FileLog = FileLog + NEED + "\n";
                        FileLog += "The firmware version check is complete.\n";
                        UnLockAllButtons();
                    }
                }
            }
        }
        /// <summary>
        /// Runs the version check for the Check button. Being async void, it lets the click handler
        /// return at the first await, and the code after the await resumes on the UI thread, so
        /// TBTCheck and the list and log updates may touch controls directly. The check result
        /// decides the first word written to result.log.
        /// </summary>
        private async void Autotest()
        {
            status = "";
            result = "";
            listView1.Items.Clear();
            LockAllButtons();
            AddLog("");
            AddLog("");
            AddLog("Checking current Dock FW version......");

            // Reset progress bar
            progressBar.Value = 0;

            // Asynchronously update the progress bar
            await Task.Run(() =>
            {
                // i runs 0, 20, ... 100, six steps 100 ms apart, so the bar fills in about 0.6 s
                // before any real check begins. The bar follows this timing, not the progress of
                // any tool.
                for (int i = 0; i <= 100; i += 20)
                {
                    Thread.Sleep(100); // Simulate slow execution

                    // Update progress bar using the thread-safe method
                    UpdateProgressBar(i);
                }
            });
            listView1.Focus();

            TBTCheck();
            // All thirteen fields must be exactly PASS; an empty string left by a check counts as
            // not passing.
            if (TBTcheck == "PASS" && TBTVcheck == "PASS" && TBTNcheck == "PASS" && USB1check == "PASS" && USB2check == "PASS" && USB3check == "PASS" && PDcheck == "PASS" && HDMIcheck == "PASS" && DPcheck == "PASS" && DMCcheck == "PASS" && AUDIOcheck == "PASS" && LANcheck == "PASS" && SDcheck == "PASS")

            {
                // The details line is this prefix followed by FileLog's setting-version pairs, for
                // example "pass,T,M,FW Version,|1234-1234|".
                WriteResultLog("pass", "pass,T,M,FW Version,|" + FileLog);
                if (AutoTestSetting == "1")
                {
                    // Application.Exit does not stop this method, so the statements after the
                    // if/else still run.
                    Application.Exit();
                }
            }
            else
            {
                WriteResultLog("fail", "fail,DB1004,M,FW Version,|" + FileLog);
                if (AutoTestSetting == "1")
                {
                    Application.Exit();
                }
            }
            DebugLog += FileLog;
            DebugLog = "";
            // FileLog is emptied after every run so the next check does not carry over old pairs.
            FileLog = "";
            listView1.Focus();
            UnLockAllButtons();
        }
        /// <summary>
        /// Starts Autotest without awaiting it. Autotest locks the buttons before its first await,
        /// so a second click cannot start another run until it unlocks them.
        /// </summary>
        private void CheckButton_Click(object sender, EventArgs e)
        {
            Autotest();
        }
        /// <summary>
        /// Locks both buttons, prints the warnings, then animates the bar in 21 steps of 5, from 0
        /// to 100, about 50 ms apart, roughly one second in all. TBTupdate then runs on the UI
        /// thread after the await. PDTime is reset to zero before each update.
        /// </summary>
        private async void UpdateButton_Click(object sender, EventArgs e)
        {
            listView1.Items.Clear();
            LockAllButtons();
            AddLog("");
            AddLog("Thunderbolt Firmware starts updating.");
            AddLog("Please wait for about 5 minutes and do not perform any actions.");
            richTextBox1.SelectionColor = Color.Red;
            richTextBox1.SelectedText = "DO NOT DISCONNECT THE AC ADAPTER OR TYPR-C CABLE\n";
            progressBar.Value = 0;
            PDTime = 0;
            await Task.Run(() =>
            { // Asynchronously update the progress bar
                for (int i = 0; i <= 100; i += 5)
                {
                    Thread.Sleep(50); // Simulate slow execution

                    // Update progress bar using the thread-safe method
                    UpdateProgressBar(i);
                }
            });
            TBTupdate();
        }

        // Method to execute a command line tool and get its output
        private static string RunProcessAndGetOutput(string filePath, string arguments)
        {
            // Starts the program directly, without the shell, hides any console window and
            // captures standard output only. Standard error is not redirected and the exit code is
            // not read. A file that cannot be started makes Process.Start throw, and the exception
            // reaches the caller.
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = filePath;
            psi.Arguments = arguments;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.CreateNoWindow = true;

            using (Process process = Process.Start(psi))
            {
                // Output is read to the end before WaitForExit, because waiting first could stall
                // once the child filled the redirected pipe buffer and blocked on its next write.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
