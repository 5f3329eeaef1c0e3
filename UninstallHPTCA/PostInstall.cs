/*
 * Shows a small topmost progress window while a background worker runs a cleanup utility from the
 * temp folder and then silently uninstalls a fixed set of MSI products. On load, a 7-second timer
 * starts nudging the progress bar forward; the bar is not tied to the worker, so it only signals
 * that work is still going on. When the worker finishes, its completion handler stops the timer,
 * fills the bar, closes the form and ends the application. The label text is a translated string
 * fetched through csSettings.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Security.AccessControl;
using Microsoft.Win32;

namespace UninstallHPTCA
{
    public class PostInstall : Form
    {
        Timer tim;
        private BackgroundWorker bgWorker;
        private int iCounter;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label lblMessage;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox pictureBox1;
        csSettings ISSettings = new csSettings();

        private delegate void SetTextCallback();
        private delegate void UpdateProgress();

        public PostInstall(bool bIsSilent)
        {
            if (bIsSilent)
            {
                this.Visible = false;
            }
            InitializeComponent();
            // This must run after InitializeComponent, because that call creates lblMessage. If
            // the translation lookup fails it returns an empty string, so the label is left blank
            // instead of throwing.
            lblMessage.Text = ISSettings.getResourceTranslation("Instal_removing");
        }

        /// <summary>
        /// Start cleanup process
        /// </summary>
        private void PostInstall_Load(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Normal;
            iCounter = 0;
            tim = new Timer();
            // The timer fires every 7000 ms, and each tick advances the bar once through
            // updateProgress.
            tim.Interval = 7000;
            tim.Tick += new EventHandler(tim_Tick);
            tim.Start();
            // The bar starts at 20, so it never begins empty. updateProgress then moves it up from
            // there.
            progressBar1.Value = 20;
            progressBar1.Enabled = true;

            //start removal of HPSA
            bgWorker = new BackgroundWorker();
            bgWorker.DoWork += new DoWorkEventHandler(bgWorker_DoWork);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);
            // The cleanup runs off the UI thread so the window keeps painting. BackgroundWorker
            // raises RunWorkerCompleted back on the thread that started it, which here is the UI
            // thread.
            bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Update progress bar on each timer tick
        /// </summary>
        private void tim_Tick(object sender, EventArgs e)
        {
            iCounter = iCounter + 1; //7 seconds
            UpdateProgress d = new UpdateProgress(updateProgress);
            // Invoke runs updateProgress on the UI thread. A Forms timer already ticks on that
            // thread, so the call completes before the tick returns.
            this.Invoke(d);            
        }

        /// <summary>
        /// Update progress bar UI
        /// </summary>
        private void updateProgress()
        {
            try
            {
                // The step shrinks as the bar fills: +4 below 30, +3 from 30 to 59, +2 from 60 to
                // 89 and +1 from 90 to 99. For example, 20 becomes 24, 28, 32 and then 35. Once
                // the bar reaches 100, the next tick resets it to 30 and then adds 3 in the same
                // tick, giving 33, so the bar keeps cycling for as long as the worker runs.
                if (progressBar1.Value < 101)
                {
                    if (progressBar1.Value > 99)
                    {
                        progressBar1.Value = 30;
                    }
                    if (progressBar1.Value > 89 && progressBar1.Value < 100)
                    {
                        progressBar1.Value = progressBar1.Value + 1;
                    }
                    if (progressBar1.Value < 90 && progressBar1.Value > 59)
                    {
                        progressBar1.Value = progressBar1.Value + 2;
                    }
                    else if (progressBar1.Value < 60 && progressBar1.Value > 29)
                    {
                        progressBar1.Value = progressBar1.Value + 3;
                    }
                    else if (progressBar1.Value < 30)
                    {
                        progressBar1.Value = progressBar1.Value + 4;
                    }
                }
            }
            catch (Exception ex)
            {
                // If a Value assignment throws, the bar falls back to its starting value of 20.
                progressBar1.Value = 20;
            }
        }

        /// <summary>
        /// Stops the timer and closes the application
        /// </summary>
        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (tim != null)
            {
                tim.Stop();
            }
            // The bar is shown as full just before the window closes. Application.Exit then ends
            // the message loop.
            progressBar1.Value = 100;
            this.Close();
            Application.Exit();
        }

        /// <summary>
        /// Uninstall background worker
        /// thread starter
        /// </summary>
        private void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                //Launching HPHASUtil.exe to clean up service and file
                Process p = new Process();
                // The utility is expected in the folder named by the TEMP environment variable. If
                // it is not there, the launch is skipped and the MSI removal below still runs.
                p.StartInfo.FileName = System.Environment.GetEnvironmentVariable("temp") + "\\HPHASUtil.exe";
                p.StartInfo.Arguments = "/hascleanup";
                p.StartInfo.CreateNoWindow = true;
                if (System.IO.File.Exists(p.StartInfo.FileName))
                {
                    p.Start();
                    p.WaitForExit();
                    // After the utility exits there is a fixed 3-second pause before the MSI
                    // uninstalls begin.
                    System.Threading.Thread.Sleep(3000);
                }

                //remove the other MSI products
                Tasks.remOtherMSI();
            }
            catch(Exception ec){ }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PostInstall));
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.lblMessage = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            this.progressBar1.ForeColor = System.Drawing.SystemColors.ButtonFace;
            this.progressBar1.Location = new System.Drawing.Point(22, 35);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(331, 23);
            this.progressBar1.TabIndex = 0;
            this.lblMessage.AutoSize = true;
            this.lblMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMessage.ForeColor = System.Drawing.Color.GhostWhite;
            this.lblMessage.Location = new System.Drawing.Point(22, 9);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(330, 15);
            this.lblMessage.TabIndex = 1;
            this.lblMessage.Text = "Configuring/Removing IXVEVO Support Assistant... Please wait...";
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(136, 73);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(103, 62);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.ClientSize = new System.Drawing.Size(375, 145);
            this.ControlBox = false;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.progressBar1);
            this.ForeColor = System.Drawing.SystemColors.InactiveCaptionText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "PostInstall";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "IXVEVO Support Assistant";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.PostInstall_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
