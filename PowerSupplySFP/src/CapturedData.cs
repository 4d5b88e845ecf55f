/*
 * Shows a dialog that reads back blocks of captured voltage or current samples from a
 * PsuTriggering instance and lists them by address. The constructor keeps the trigger and an
 * initial address, which seeds the start spin box. Both read buttons share one click handler. It
 * sizes a buffer from the count box, clears the matching list, moves the trigger's address counter
 * to the start value, reads that many samples and adds one row per sample.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Obnotra.Lxi.Pi743;

namespace PowerSupplySFP
{
    public class CapturedData : Form
    {
        #region Private Members
        private IContainer components;
        private Label labelStrt;
        private Label labelCnt;
        private NumericUpDown nudStart;
        private NumericUpDown nudCount;
        private Button btnVoltage;
        private Button btnCurrent;
        private ListView listViewVoltage;
        private ListView listViewCurrent;
        private GroupBox groupBoxVoltage;
        private GroupBox groupBoxCurrent;
        private GroupBox groupBoxSettings;
        private ColumnHeader columnHeaderVoltage;
        private ColumnHeader columnHeaderVoltageAddress;
        private ColumnHeader columnHeaderCurrentAddress;
        private ColumnHeader columnHeaderCurrent;

        /// <summary>
        /// _trigger is used for every read; _address is only used by the constructor to seed the
        /// start box.
        /// </summary>
        private PsuTriggering _trigger;
        private decimal _address;
        #endregion

        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }
        #endregion

        #region Constructor
        public CapturedData( PsuTriggering trigger, decimal address )
        {
            InitializeComponent();

            _trigger = trigger;
            _address = address;

            // NumericUpDown throws ArgumentOutOfRangeException for values outside its 0 to 16384
            // range, so the caller's address must fall inside it.
            nudStart.Value = _address;
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Both spin boxes stop at 16384, and the count box starts at 1 and cannot go below it, so
        /// each read asks for at least one sample.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CapturedData));
            this.labelStrt = new System.Windows.Forms.Label();
            this.labelCnt = new System.Windows.Forms.Label();
            this.nudStart = new System.Windows.Forms.NumericUpDown();
            this.nudCount = new System.Windows.Forms.NumericUpDown();
            this.btnVoltage = new System.Windows.Forms.Button();
            this.btnCurrent = new System.Windows.Forms.Button();
            this.listViewVoltage = new System.Windows.Forms.ListView();
            this.listViewCurrent = new System.Windows.Forms.ListView();
            this.groupBoxVoltage = new System.Windows.Forms.GroupBox();
            this.groupBoxCurrent = new System.Windows.Forms.GroupBox();
            this.groupBoxSettings = new System.Windows.Forms.GroupBox();
            this.columnHeaderVoltage = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderVoltageAddress = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderCurrentAddress = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderCurrent = new System.Windows.Forms.ColumnHeader();
            ((System.ComponentModel.ISupportInitialize)(this.nudStart)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCount)).BeginInit();
            this.groupBoxVoltage.SuspendLayout();
            this.groupBoxCurrent.SuspendLayout();
            this.groupBoxSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelStrt
            // 
            this.labelStrt.AutoSize = true;

            this.labelStrt.Location = new System.Drawing.Point(37, 16);
            this.labelStrt.Name = "labelStrt";
            this.labelStrt.Size = new System.Drawing.Size(72, 13);
            this.labelStrt.TabIndex = 0;
            this.labelStrt.Text = "Start address:";
            // 
            // labelCnt
            // 
            this.labelCnt.AutoSize = true;
            this.labelCnt.Location = new System.Drawing.Point(218, 16);
            this.labelCnt.Name = "labelCnt";
            this.labelCnt.Size = new System.Drawing.Size(129, 13);
            this.labelCnt.TabIndex = 1;
            this.labelCnt.Text = "Number of values to read:";
            // 
            // nudStart
            // 
            this.nudStart.Location = new System.Drawing.Point(40, 32);
            this.nudStart.Maximum = new decimal(new int[] {
            16384,
            0,
            0,
            0});
            this.nudStart.Name = "nudStart";
            this.nudStart.Size = new System.Drawing.Size(120, 20);
            this.nudStart.TabIndex = 2;
            // 
            // nudCount
            // 
            this.nudCount.Location = new System.Drawing.Point(221, 32);
            this.nudCount.Maximum = new decimal(new int[] {
            16384,
            0,
            0,
            0});
            this.nudCount.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudCount.Name = "nudCount";
            this.nudCount.Size = new System.Drawing.Size(120, 20);
            this.nudCount.TabIndex = 3;
            this.nudCount.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // btnVoltage
            // 
            this.btnVoltage.Location = new System.Drawing.Point(11, 29);
            this.btnVoltage.Name = "btnVoltage";
            this.btnVoltage.Size = new System.Drawing.Size(158, 23);
            this.btnVoltage.TabIndex = 4;
            this.btnVoltage.Text = "Read Voltage";
            this.btnVoltage.UseVisualStyleBackColor = true;
            this.btnVoltage.Click += new System.EventHandler(this.btnRead_Click);
            // 
            // btnCurrent
            // 
            this.btnCurrent.Location = new System.Drawing.Point(11, 29);
            this.btnCurrent.Name = "btnCurrent";
            this.btnCurrent.Size = new System.Drawing.Size(158, 23);
            this.btnCurrent.TabIndex = 5;
            this.btnCurrent.Text = "Read Current";
            this.btnCurrent.UseVisualStyleBackColor = true;
            this.btnCurrent.Click += new System.EventHandler(this.btnRead_Click);
            // 
            // listViewVoltage
            // 
            this.listViewVoltage.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderVoltageAddress,
            this.columnHeaderVoltage});
            this.listViewVoltage.FullRowSelect = true;
            this.listViewVoltage.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewVoltage.Location = new System.Drawing.Point(11, 74);
            this.listViewVoltage.Name = "listViewVoltage";
            this.listViewVoltage.Size = new System.Drawing.Size(158, 200);
            this.listViewVoltage.TabIndex = 6;
            this.listViewVoltage.UseCompatibleStateImageBehavior = false;
            this.listViewVoltage.View = System.Windows.Forms.View.Details;
            // 
            // listViewCurrent
            // 
            this.listViewCurrent.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderCurrentAddress,
            this.columnHeaderCurrent});
            this.listViewCurrent.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewCurrent.Location = new System.Drawing.Point(11, 74);
            this.listViewCurrent.Name = "listViewCurrent";
            this.listViewCurrent.Size = new System.Drawing.Size(158, 200);
            this.listViewCurrent.TabIndex = 7;
            this.listViewCurrent.UseCompatibleStateImageBehavior = false;
            this.listViewCurrent.View = System.Windows.Forms.View.Details;
            // 
            // groupBoxVoltage
            // 
            this.groupBoxVoltage.Controls.Add(this.listViewVoltage);
            this.groupBoxVoltage.Controls.Add(this.btnVoltage);
            this.groupBoxVoltage.Location = new System.Drawing.Point(12, 80);
            this.groupBoxVoltage.Name = "groupBoxVoltage";
            this.groupBoxVoltage.Size = new System.Drawing.Size(180, 280);
            this.groupBoxVoltage.TabIndex = 8;
            this.groupBoxVoltage.TabStop = false;
            this.groupBoxVoltage.Text = "Voltage";
            // 
            // groupBoxCurrent
            // 
            this.groupBoxCurrent.Controls.Add(this.btnCurrent);
            this.groupBoxCurrent.Controls.Add(this.listViewCurrent);
            this.groupBoxCurrent.Location = new System.Drawing.Point(213, 80);
            this.groupBoxCurrent.Name = "groupBoxCurrent";
            this.groupBoxCurrent.Size = new System.Drawing.Size(180, 280);
            this.groupBoxCurrent.TabIndex = 9;
            this.groupBoxCurrent.TabStop = false;
            this.groupBoxCurrent.Text = "Current";
            // 
            // groupBoxSettings
            // 
            this.groupBoxSettings.Controls.Add(this.labelCnt);
            this.groupBoxSettings.Controls.Add(this.nudCount);
            this.groupBoxSettings.Controls.Add(this.labelStrt);
            this.groupBoxSettings.Controls.Add(this.nudStart);
            this.groupBoxSettings.Location = new System.Drawing.Point(12, 12);
            this.groupBoxSettings.Name = "groupBoxSettings";
            this.groupBoxSettings.Size = new System.Drawing.Size(381, 62);
            this.groupBoxSettings.TabIndex = 10;
            this.groupBoxSettings.TabStop = false;
            this.groupBoxSettings.Text = "Settings";
            // 
            // columnHeaderVoltage
            // 
            this.columnHeaderCurrent.Text = "Current";
            this.columnHeaderCurrent.Width = 75;
            this.columnHeaderVoltage.Text = "Voltage";
            this.columnHeaderVoltage.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeaderVoltage.Width = 75;
            // 
            // columnHeaderVoltageAddress
            // 
            this.columnHeaderVoltageAddress.Text = "Address";
            // 
            // columnHeaderCurrentAddress
            // 
            this.columnHeaderCurrentAddress.Text = "Address";
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(411, 372);
            this.Controls.Add(this.groupBoxSettings);
            this.Controls.Add(this.groupBoxCurrent);
            this.Controls.Add(this.groupBoxVoltage);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "CapturedData";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "CapturedData";
            ((System.ComponentModel.ISupportInitialize)(this.nudStart)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCount)).EndInit();
            this.groupBoxVoltage.ResumeLayout(false);
            this.groupBoxCurrent.ResumeLayout(false);
            this.groupBoxSettings.ResumeLayout(false);
            this.groupBoxSettings.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        #region Event Handlers
        private void btnRead_Click(object sender, EventArgs e)
        {
            Button btn = sender as Button;

            // The same start value both positions the address counter and labels the rows.
            int start = (int)nudStart.Value;
            double[] voltage;

            // The branch depends only on the sender's Name: btnVoltage contains "Voltage" and
            // takes this branch, while btnCurrent falls to the else branch.
            if (btn.Name.Contains("Voltage"))
            {
                // Voltage
                // Create an array of the right length to hold the data
                voltage = new double[(int)nudCount.Value];

                // Before clicking the button move the counters back to the right addresss.
                // Reset the current list of captured data
                listViewVoltage.Items.Clear();

                // Move the address counter back to the right address
                _trigger.SetAddressCounter(start);

                // Read and capture/store the newly triggered voltages.
                // Use different ReadCapturedVoltage method that gets an array of values,
                // the number of which is determined by the second parameter ('count').
                _trigger.ReadCapturedVoltage(ref voltage, voltage.Length);

                // Add to the listview
                for (int i = 0; i < voltage.Length; i++)
                {
                    // Each row pairs the address start + i with its sample. With start 100, the
                    // third sample is labelled 102, and 5.2 prints as "05.200 V".
                    String[] str = new String[] { (i + start).ToString(), String.Format("{0:00.000} V", voltage[i]) };
                    ListViewItem lvi = new ListViewItem(str);
                    listViewVoltage.Items.Add(lvi);

                }
            }
            else
            {
                // Current
                // Create an array of the right length to hold the data
                double[] current = new double[(int)nudCount.Value];

                // Before clicking the button move the counters back to the right addresss.
                // Reset the current list of captured data
                listViewCurrent.Items.Clear();

                // Move the address counter back to the right address
                _trigger.SetAddressCounter(start);

                // Read and capture/store the newly triggered currents.
                // Use different ReadCapturedCurrent method that gets an array of values,
                // the number of which is determined by the second parameter ('count').
                _trigger.ReadCapturedCurrent(ref current, (int)nudCount.Value);

                // Add to the listview
                for (int i = 0; i < current.Length; i++)
                {
                    // Currents keep at least one integer digit, so 0.5 prints as "0.500 A".
                    String[] str = new String[] { (i + start).ToString(), String.Format("{0:0.000} A", current[i]) };
                    ListViewItem lvi = new ListViewItem(str);
                    listViewCurrent.Items.Add(lvi);
                }
            }
        }
        #endregion
    }
}
