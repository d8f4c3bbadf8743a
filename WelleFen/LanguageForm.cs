/*
 * Language picker dialog that offers seven fixed cultures, shown and sorted by the native name of
 * their language. The constructor preselects the entry whose language matches the current culture
 * and otherwise keeps the first entry. Clicking OK applies the chosen culture to the current
 * thread and to the Localization and DoWorkLocalization resource classes; Cancel changes nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using WelleFen.Properties;

namespace WelleFen
{
    public class LanguageForm : Form
    {
        private List<LanguageInfo> listLanguage;

        public LanguageForm()
        {
            InitializeComponent();

            Text = Application.ProductName;
            Icon = Resources.IconEvravanSolarElectricSolderaFuture;
            listLanguage = new List<LanguageInfo>();

            listLanguage.Add(new LanguageInfo("de-DE"));
            listLanguage.Add(new LanguageInfo("en-GB"));
            listLanguage.Add(new LanguageInfo("pt-PT"));
            listLanguage.Add(new LanguageInfo("it-IT"));
            listLanguage.Add(new LanguageInfo("fr-FR"));
            listLanguage.Add(new LanguageInfo("es-ES"));
            listLanguage.Add(new LanguageInfo("el-GR"));
            // Sort uses LanguageInfo.CompareTo, so entries are ordered by native language name,
            // not by culture code.
            listLanguage.Sort();

            comboBoxLanguage.Items.AddRange(listLanguage.ToArray());
            // Index 0 stays selected when the loop below finds no matching entry.
            comboBoxLanguage.SelectedIndex = 0;

            // Both sides are reduced to a language LCID: the parent's LCID when the parent is not
            // the invariant culture, otherwise the culture's own. So a current culture of de-AT
            // selects the de-DE entry, because both have the parent de.
            for (int i = 0; i < comboBoxLanguage.Items.Count; i++)
                if (comboBoxLanguage.Items[i] as LanguageInfo != null)
                    if ((comboBoxLanguage.Items[i] as LanguageInfo).CultureInfo.Parent != CultureInfo.InvariantCulture ? (comboBoxLanguage.Items[i] as LanguageInfo).CultureInfo.Parent.LCID == (Application.CurrentCulture.Parent != CultureInfo.InvariantCulture ? Application.CurrentCulture.Parent.LCID : Application.CurrentCulture.LCID) : (comboBoxLanguage.Items[i] as LanguageInfo).CultureInfo.LCID == (Application.CurrentCulture.Parent != CultureInfo.InvariantCulture ? Application.CurrentCulture.Parent.LCID : Application.CurrentCulture.LCID))
                    {
                        comboBoxLanguage.SelectedIndex = i;
                        break;
                    }
        }

        /// <summary>
        /// Runs before the dialog closes with DialogResult.OK. The resource classes get the culture
        /// as well as the thread, so their string lookups use the chosen language.
        /// </summary>
        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (comboBoxLanguage.SelectedItem as LanguageInfo != null)
            {
                CultureInfo cultureinfo = (comboBoxLanguage.SelectedItem as LanguageInfo).CultureInfo;
                Thread.CurrentThread.CurrentCulture = cultureinfo;
                Thread.CurrentThread.CurrentUICulture = cultureinfo;

                Localization.Culture = cultureinfo;
                DoWorkLocalization.Culture = cultureinfo;
            }
        }

        /// <summary>
        /// Wraps one culture. Equality, hashing and sort order all work at the language level, so
        /// two cultures with the same parent language count as the same entry.
        /// </summary>
        private class LanguageInfo : IComparable<LanguageInfo>
        {
            private CultureInfo cultureInfo;

            public LanguageInfo(string culture)
            {
                cultureInfo = new CultureInfo(culture);
            }

            public string NativeName
            {
                get
                {
                    // A specific culture such as en-GB shows its neutral parent's name; a neutral
                    // culture shows its own.
                    if (cultureInfo.Parent != CultureInfo.InvariantCulture)
                        return cultureInfo.Parent.NativeName;
                    else
                        return cultureInfo.NativeName;
                }
            }

            public CultureInfo CultureInfo
            {
                get { return cultureInfo; }
            }

            public override string ToString()
            {
                return NativeName;
            }

            public override bool Equals(object obj)
            {
                var languageInfo = obj as LanguageInfo;

                if (languageInfo != null)
                    if (languageInfo.CultureInfo.Parent != CultureInfo.InvariantCulture ? languageInfo.CultureInfo.Parent.LCID == (cultureInfo.Parent != CultureInfo.InvariantCulture ? cultureInfo.Parent.LCID : cultureInfo.LCID) : languageInfo.CultureInfo.LCID == (cultureInfo.Parent != CultureInfo.InvariantCulture ? cultureInfo.Parent.LCID : cultureInfo.LCID))
                        return true;

                return false;
            }

            /// <summary>
            /// Hashing the native name matches Equals, because cultures that are equal by language
            /// LCID take their name from the same culture.
            /// </summary>
            public override int GetHashCode()
            {
                return NativeName.GetHashCode();
            }

            int IComparable<LanguageInfo>.CompareTo(LanguageInfo other)
            {
                return NativeName.CompareTo(other.NativeName);
            }
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Holds LanguageInfo items, whose ToString supplies the displayed text.
        /// </summary>
        private ComboBox comboBoxLanguage;
        private Label label1;
        private Button buttonOk;
        private Button buttonCancel;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(LanguageForm));
            this.comboBoxLanguage = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // comboBoxLanguage
            // 
            this.comboBoxLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxLanguage.FormattingEnabled = true;
            resources.ApplyResources(this.comboBoxLanguage, "comboBoxLanguage");
            this.comboBoxLanguage.Name = "comboBoxLanguage";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // buttonOk
            // 
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.buttonOk, "buttonOk");
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // LanguageForm
            // 
            this.AcceptButton = this.buttonOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboBoxLanguage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LanguageForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
