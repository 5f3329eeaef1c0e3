/*
 * Shows a small progress window while one chosen install or removal task runs on a
 * BackgroundWorker, then closes itself when that task ends. The constructor stores the task and a
 * silent flag, hides the form in silent mode and picks the status label text. On load the form
 * starts a Windows Forms timer that animates the progress bar, and starts the worker. DoWork
 * branches on the stored task to one helper, which mostly launches an external program and blocks
 * until it exits. RunWorkerCompleted stops the timer and closes the form, so the window stays open
 * exactly as long as the task runs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
namespace installHPTCA
{
	public class RemPrev : Form 
	{
		/// <summary>
		/// Selects the single task the form performs; DoWork compares the stored value against
		/// these one at a time.
		/// </summary>
		internal enum RunTasks { InstallCeement, InstallHelpSupportPre, InstallHelpSupportPost, RemoveASL, RemoveHPSA40, RemoveALL, InstallACLM, InstallResources, RemoveStandAloneResources };
        /// <summary>
        /// Created in RemPrev_Load and stopped in bgInstaller_RunWorkerCompleted; its interval
        /// depends on the task.
        /// </summary>
        System.Windows.Forms.Timer tim;
        /// <summary>
        /// Set once in the constructor, then read by RemPrev_Load on the UI thread and by DoWork on
        /// the worker thread.
        /// </summary>
        private RunTasks _RunTasks;
        /// <summary>
        /// Parameterless delegate used to hand updateProgress to Control.Invoke.
        /// </summary>
        private delegate void UpdateProgress();
        private BackgroundWorker bgInstaller;
        /// <summary>
        /// Supplies translated label text, the main application path, the product GUID and a
        /// registry path segment to the helpers below.
        /// </summary>
        csSettings SFSettings = new csSettings();

        private bool isSilent = false;
        private System.Windows.Forms.Label lblInstall;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.PictureBox pictureBox1;

		//Creates the progress window.
		internal RemPrev(RunTasks runTasks, bool bIsSilent)
		{
            // Must run first so lblInstall exists before its Text is set below.
            InitializeComponent();
            isSilent = bIsSilent;
            // In silent mode the window is hidden, minimized and kept off the taskbar, so the task
            // runs with no visible progress.
            if(bIsSilent)
            {
                this.Visible = false;
                WindowState = FormWindowState.Minimized;
                ShowInTaskbar = false;
            }
            // Label choice: the pre-install step shows "Instal_Init", the three removal tasks
            // listed next show "Instal_removing", and every other task, RemoveHPSA40 included,
            // shows "Instal_finishing".
            if (runTasks == RunTasks.InstallHelpSupportPre)
            {
                lblInstall.Text = SFSettings.getResourceTranslation("Instal_Init");
            }
            else if ((runTasks == RunTasks.RemoveASL) || (runTasks == RunTasks.RemoveALL) || (runTasks == RunTasks.RemoveStandAloneResources))
            {
                lblInstall.Text = SFSettings.getResourceTranslation("Instal_removing");
            }
            else
            {
                lblInstall.Text = SFSettings.getResourceTranslation("Instal_finishing");
            }
            _RunTasks = runTasks;
		}

        //Called on the Form load.
        private void RemPrev_Load(object sender, EventArgs e)
		{
            // Starting at 2 puts the first ticks in the fastest step band of updateProgress.
            progressBar1.Value = 2;
            progressBar1.Enabled = true;
			//Create the progress timer.
            tim = new System.Windows.Forms.Timer();
            // The pre-install step ticks every 500 ms; all other tasks tick every 3000 ms, so
            // their bar moves six times slower.
            if (_RunTasks == RemPrev.RunTasks.InstallHelpSupportPre)
            {
                tim.Interval = 500;
            }
            else
            {
                tim.Interval = 3000;
            }
            // A Windows Forms timer raises Tick on the UI thread, so the animation keeps running
            // while the worker blocks.
            tim.Tick += new EventHandler(tim_Tick);
            tim.Start();

            // set up the installation 
            bgInstaller = new BackgroundWorker();
            bgInstaller.DoWork += new DoWorkEventHandler(bgInstaller_DoWork);
            bgInstaller.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgInstaller_RunWorkerCompleted);
            // DoWork runs on a thread-pool thread; RunWorkerCompleted is raised back on the UI
            // thread, even when DoWork throws.
            bgInstaller.RunWorkerAsync();
		}

        // do this when the install complete
        private void bgInstaller_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Stopping the timer first keeps any later tick from invoking updateProgress on a form
            // that is closing.
            tim.Stop();
            this.Close();
        }

        // we need to run the HPHASInstall.jse before the real installation
        private void doHPHASInstallTasks()
        {
            System.Diagnostics.Process pProcess = new System.Diagnostics.Process();
            // The script path is quoted so a startup folder with spaces stays one argument, and
            // "PRE" is passed after it.
            pProcess.StartInfo.Arguments = "\"" + Application.StartupPath + "\\HPHASInstall.jse\" " + "PRE";
            pProcess.StartInfo.FileName = "wscript.exe";
            pProcess.StartInfo.CreateNoWindow = true;
            pProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            pProcess.Start();
            // There is no try here, so a launch failure becomes the worker's error and the form
            // still closes on completion.
            pProcess.WaitForExit();
            
        }

        // Start the installation
		private void bgInstaller_DoWork(object sender, DoWorkEventArgs e)
		{
            if (_RunTasks == RunTasks.InstallHelpSupportPre)
            {
                //*******************************************************************
                // start the task to run before HPHASInstall.msi
                //*******************************************************************
                doHPHASInstallTasks();
            }
            else if (_RunTasks == RunTasks.InstallCeement)
            {
				//*******************************************************************
				// install the CEEMENT
				//*******************************************************************
				installCeement();
            }
            else if (_RunTasks == RunTasks.InstallHelpSupportPost)
            {
                //*******************************************************************
                // start the task to run after HPHASInstall.msi
                //*******************************************************************
                doHelpSupportInstallPOST();
            }
            else if (_RunTasks == RunTasks.RemoveASL)
            {
                //*******************************************************************
                // remove ASL product
                //*******************************************************************
                removeASLProduct();
            }
            else if (_RunTasks == RunTasks.RemoveHPSA40)
            {
                //*******************************************************************
                // remove IXVEVO SA 4.0 product
                //*******************************************************************
                removeHPSA40Product();
            }
            else if (_RunTasks == RunTasks.RemoveALL)
            {
                //*******************************************************************
                // remove legacy product
                //*******************************************************************
                removeAllProduct();
            }
            else if (_RunTasks == RunTasks.InstallResources)
            {
                //*******************************************************************
                // install resources
                //*******************************************************************
                installResources();
            }
            else if (_RunTasks == RunTasks.RemoveStandAloneResources)
            {
                //*******************************************************************
                // remove resources
                //*******************************************************************
                removeResources();
            }
		}

        // run the help and support utility after its installation
        private void doHelpSupportInstallPOST()
        {
            // Any failure to start HPHASUtil.exe is swallowed, so the worker always completes
            // normally.
            try
            {
                System.Diagnostics.Process pProcess = new System.Diagnostics.Process();
                pProcess.StartInfo.FileName = Application.StartupPath + "\\HPHASUtil.exe";
                pProcess.StartInfo.Arguments = "/hasinstall";
                pProcess.StartInfo.CreateNoWindow = true;
                pProcess.Start();
                pProcess.WaitForExit();
            }
            catch
            {
                // do nothing
            }
        }

        // run the uninstall commands listed in the resource install files
        private void removeResources()
        {
            try
            {
                // The main application path is joined without a separator, so it must already end
                // with a backslash.
                DirectoryInfo di = new DirectoryInfo(SFSettings.getMainAppPath() + "Resources\\Install");

                foreach (var fi in di.GetFiles())
                {
                    System.Diagnostics.Process pProcess = new System.Diagnostics.Process();
                    string contents = File.ReadAllText(fi.FullName);

                    string[] keys = contents.Split('"');
                    // Files with no quote character yield a single piece and are skipped.
                    if (keys.Length > 1)
                    {
                        pProcess.StartInfo.FileName = keys[1];
                        if (keys.Length > 2 && keys[2].Length > 0)
                        {
                            pProcess.StartInfo.Arguments = contents.Substring(contents.IndexOf(keys[2]));
                        }
                        pProcess.StartInfo.CreateNoWindow = true;
                        // The inner try lets one failing command be logged without stopping the
                        // remaining files.
                        try
                        {
                            pProcess.Start();
                            pProcess.WaitForExit();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                    }
                    // Runs for every file, started or not, releasing the Process object before the
                    // next iteration.
                    pProcess.Close();
                }

            }
            catch (Exception ex)
            {
                // Catches a missing directory or unreadable file; such a failure ends the loop for
                // all remaining files.
                Console.WriteLine(ex.Message);
            }

        }

        // invoke the helper to remove legacy products
        private void removeAllProduct()
        {
            System.Diagnostics.Process pProcess = new System.Diagnostics.Process();
            // Runs UninstallHPTCA.exe from the temp folder with no try, so a missing file surfaces
            // as the worker's error.
            pProcess.StartInfo.FileName = Environment.GetEnvironmentVariable("temp") + "\\UninstallHPTCA.exe";
            pProcess.Start();
            pProcess.WaitForExit();
        }

		//invoke the ACLM install
		private void installACLM()
		{
			try
			{
				System.Diagnostics.Process pProcess = new System.Diagnostics.Process();
				System.Diagnostics.ProcessStartInfo pInfo = new System.Diagnostics.ProcessStartInfo();

				string cWinDir = Environment.GetEnvironmentVariable("windir"); 
				// The package name contains spaces, which is why the argument below wraps it in
				// quotes.
				string strSubFile = Environment.GetEnvironmentVariable("temp") + "\\IXVEVO ActiveCheck Local Mode.msi";
				pInfo.FileName = cWinDir + @"\system32\msiexec.exe";
				// /i installs the package and /qn runs msiexec with no user interface.
				pInfo.Arguments = "/i \"" + strSubFile + "\" /qn";
				pInfo.WindowStyle = ProcessWindowStyle.Hidden;
				pProcess.StartInfo = pInfo;
				pProcess.Start();
				pProcess.WaitForExit();
			}
			catch
			{
				// do nothing
			}
		}
		private void installResources()
		{
			try
			{
				string strPath = SFSettings.getMainAppPath();
				strPath = strPath + "Resources\\Resource.exe";
				// When Resource.exe is absent nothing runs and the method returns at once.
				if (File.Exists(strPath) )
				{
					System.Diagnostics.Process pProcess = new System.Diagnostics.Process();
					System.Diagnostics.ProcessStartInfo pInfo = new System.Diagnostics.ProcessStartInfo();
					pInfo.FileName = strPath;
					pInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    pInfo.CreateNoWindow = true;
					pProcess.StartInfo = pInfo;
					pProcess.Start();
					pProcess.WaitForExit();

				}
			}
			catch
			{
				// do nothing
			}
		}
        //invoke the IXVEVO SA 40 MSI
        private void removeHPSA40Product()
        {
            System.Diagnostics.Process pProcess = new System.Diagnostics.Process();
            pProcess.StartInfo.FileName = "msiexec";

            // /x uninstalls the product with the GUID from the settings, and /qn suppresses all
            // UI; exceptions are not caught here.
            string arg = "/x " + SFSettings.ProductGuid + " /qn";
            pProcess.StartInfo.Arguments = arg;
            pProcess.Start();
            pProcess.WaitForExit();
        }

        private void removeASLProduct()
        {
            try
            {
				// Any exception from removeASL is swallowed so the form still closes normally.
				csRemASL.removeASL();
            }
            catch
            {
                // do nothing
            }
        }
		private void installCeement()
		{
			try
			{
                bool bIsCeementInstalled = true;
                if (bIsCeementInstalled)
                {
                    System.Diagnostics.Process pProcess = new System.Diagnostics.Process();
                    // The script starts with the Ceement folder in temp as its current directory.
                    pProcess.StartInfo.WorkingDirectory = Environment.GetEnvironmentVariable("temp") + "\\Ceement";
                    pProcess.StartInfo.FileName = Environment.GetEnvironmentVariable("temp") + "\\Ceement\\install.cmd";
                    pProcess.StartInfo.CreateNoWindow = true;
                    pProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    pProcess.Start();
                    pProcess.WaitForExit();
                }
            }
			catch
			{
				// do nothing
			}

		}

		private void setCeementOptin()
		{
			try
			{
                // The segment from set64BitPath is inserted between "Software\" and the vendor
                // key.
                string CEEMENT_CONFIG_PATH = @"Software\" + SFSettings.set64BitPath() + @"Velvito-Calmelix\SDPApp";
                RegistryKey configKey = Registry.LocalMachine.OpenSubKey(CEEMENT_CONFIG_PATH);
                // A missing key or value throws inside the try and is silently ignored.
                string ceeIni = (string)configKey.GetValue("CeeIniFile");

                if (ceeIni.ToLower().Contains("%programdata%"))
                {
                    // The whole path is lowercased during expansion; File.Exists still matches
                    // because Windows paths are case-insensitive.
                    ceeIni = ceeIni.ToLower().Replace("%programdata%", Environment.GetEnvironmentVariable("programdata"));
                }
                if (File.Exists(ceeIni))
                {
                    string contents = File.ReadAllText(ceeIni);
                    // Every "Track=1" in the file becomes "Track=0", and the file is rewritten as
                    // ASCII.
                    contents = contents.Replace("Track=1", "Track=0");
                    File.WriteAllText(ceeIni, contents, Encoding.ASCII);
                }
			}
			catch
			{
				// do nothing
			}

		}
		//progress timer code
		private void tim_Tick(Object sender, EventArgs e)
		{
			UpdateProgress up = new UpdateProgress(updateProgress);
			// Invoke runs updateProgress synchronously on the form's thread before the tick
			// handler returns.
			Invoke(up);
		}
        //progress bar animation
        private void updateProgress()
        {
            try
            {
                // Step sizes: below 30 add 4, 30–59 add 3, 60–89 add 2, 90–99 add 1. Trace from 2:
                // 6, 10 … 30, 33 … 60, 62 … 90, 91 … 100. On the tick after reaching 100 the value
                // resets to 30 and the 30–59 branch adds 3, giving 33, so the bar keeps cycling.
                if (progressBar1.Value < 101)
                {
                    if (progressBar1.Value > 99) progressBar1.Value = 30;
                    if (progressBar1.Value > 89 && progressBar1.Value < 100)
                    {
                        progressBar1.Value += 1;
                    }
                    else if (progressBar1.Value < 90 && progressBar1.Value > 59)
                    {
                        progressBar1.Value += 2;
                    }
                    else if (progressBar1.Value < 60 && progressBar1.Value > 29)
                    {
                        progressBar1.Value += 3;
                    }
                    else if (progressBar1.Value < 30)
                    {
                        progressBar1.Value += 4;
                    }
                }
            }
            catch
            {
                // If any assignment throws, such as a value outside the bar's range, the bar
                // restarts at 20.
                progressBar1.Value = 20;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer's component container only on an explicit dispose, then lets
            // the base Form clean up.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the label, bar and picture box on a fixed, centered window with no control box,
        /// and wires Load to RemPrev_Load, the handler that starts the timer and the worker.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RemPrev));
            this.lblInstall = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // lblInstall
            // 
            this.lblInstall.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblInstall.ForeColor = System.Drawing.Color.White;
            this.lblInstall.Location = new System.Drawing.Point(12, 9);
            this.lblInstall.Name = "lblInstall";
            this.lblInstall.Size = new System.Drawing.Size(330, 13);
            this.lblInstall.TabIndex = 0;
            this.lblInstall.Text = "Installing";
            this.lblInstall.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // progressBar1
            // 
            this.progressBar1.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.progressBar1.ForeColor = System.Drawing.SystemColors.ButtonFace;
            this.progressBar1.Location = new System.Drawing.Point(27, 30);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(300, 23);
            this.progressBar1.TabIndex = 1;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.BackgroundImage")));
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pictureBox1.Location = new System.Drawing.Point(127, 55);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(101, 57);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // RemPrev
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.ClientSize = new System.Drawing.Size(350, 120);
            this.ControlBox = false;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.lblInstall);
            this.ForeColor = System.Drawing.SystemColors.InactiveCaptionText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "RemPrev";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "IXVEVO Support Assistant";
            this.Load += new System.EventHandler(this.RemPrev_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }

	}
}
