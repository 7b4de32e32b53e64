/*
 * Shows a preferences dialog that copies the main window's settings from static fields of arxForm
 * into its controls, lets the user edit them, and writes them to a comma-separated prefs file.
 * arxPrefs_Load fills the controls when the form is shown, and the change handlers wired in
 * InitializeComponent set isDirty and enable the Save button. btnSave_Click writes the general
 * settings plus one G line per game that has a path, clears isDirty, sets arxForm.reload and
 * closes the form. Each game has a check box, a path text box and a Browse button that share one
 * Tag code, and the game handlers pick their controls by that code. arxPrefs_FormClosing asks
 * before discarding edits while isDirty is set.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace ARchive_neXt
{
  /// <summary>
  /// Per-game controls come in triples named chk, tbx and btn plus the game code, such as chkAC1,
  /// tbxAC1 and btnAC1, and all three carry that code, here "AC1", in Tag.
  /// </summary>
  public class arxPrefs : System.Windows.Forms.Form
  {
    private System.Windows.Forms.GroupBox gbxOptions;
    private System.Windows.Forms.CheckBox chkDelTemp;
    private System.Windows.Forms.Button btnBrowse;
    private System.Windows.Forms.TextBox tbxTempLoc;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.PictureBox pbxClrImgVwr;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.CheckBox chkOnlyKnown;
    /// <summary>
    /// Direct parent of every per-game control; arxPrefs_Load scans its Controls for the path text
    /// boxes to decide which Browse buttons to show.
    /// </summary>
    private System.Windows.Forms.GroupBox gbxGameLoc;
    private System.Windows.Forms.Button btnPOP;
    private System.Windows.Forms.TextBox tbxPOP;
    private System.Windows.Forms.Button btnACU;
    private System.Windows.Forms.TextBox tbxACU;
    private System.Windows.Forms.Button btnAC4;
    private System.Windows.Forms.TextBox tbxAC4;
    private System.Windows.Forms.Button btnACL;
    private System.Windows.Forms.TextBox tbxACL;
    private System.Windows.Forms.Button btnAC3;
    private System.Windows.Forms.TextBox tbxAC3;
    private System.Windows.Forms.Button btnACR;
    private System.Windows.Forms.TextBox tbxACR;
    private System.Windows.Forms.Button btnACB;
    private System.Windows.Forms.TextBox tbxACB;
    private System.Windows.Forms.Button btnAC2;
    private System.Windows.Forms.TextBox tbxAC2;
    private System.Windows.Forms.Button btnAC1;
    private System.Windows.Forms.TextBox tbxAC1;
    /// <summary>
    /// Starts on CornflowerBlue from the designer and keeps the last chosen colour between
    /// openings, because pbxClrImgVwr_Click never sets its Color from the swatch.
    /// </summary>
    private System.Windows.Forms.ColorDialog clrColorDialog;
    private System.Windows.Forms.CheckBox chkAC1;
    private System.Windows.Forms.CheckBox chkACR;
    private System.Windows.Forms.CheckBox chkACB;
    private System.Windows.Forms.CheckBox chkAC2;
    private System.Windows.Forms.CheckBox chkAC3;
    private System.Windows.Forms.CheckBox chkACL;
    private System.Windows.Forms.CheckBox chkAC4;
    private System.Windows.Forms.CheckBox chkACU;
    private System.Windows.Forms.CheckBox chkPOP;
    private System.Windows.Forms.Button btnSave;
    /// <summary>
    /// Shared by the temp-folder Browse button and every game Browse button, so each handler sets
    /// Description and ShowNewFolderButton itself before showing it.
    /// </summary>
    private System.Windows.Forms.FolderBrowserDialog fbdBrowser;
    private System.Windows.Forms.CheckBox chkTFS;
    private System.Windows.Forms.Button btnTFS;
    private System.Windows.Forms.TextBox tbxTFS;
    private System.Windows.Forms.CheckBox chkACT;
    private System.Windows.Forms.Button btnACT;
    private System.Windows.Forms.TextBox tbxACT;
    private System.Windows.Forms.CheckBox chkACS;
    private System.Windows.Forms.Button btnACS;
    private System.Windows.Forms.TextBox tbxACS;
    private System.Windows.Forms.CheckBox chkRSS;
    private System.Windows.Forms.Button btnRSS;
    private System.Windows.Forms.TextBox tbxRSS;
    private System.Windows.Forms.TextBox tbxSTP;
    private System.Windows.Forms.Button btnSTP;
    private System.Windows.Forms.CheckBox chkSTP;
    private System.Windows.Forms.TextBox tbxGRW;
    private System.Windows.Forms.Button btnGRW;
    private System.Windows.Forms.CheckBox chkGRW;
    private System.Windows.Forms.TextBox tbxFH;
    private System.Windows.Forms.Button btnFH;
    private System.Windows.Forms.CheckBox chkFH;
    private System.Windows.Forms.GroupBox gbxStartup;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.CheckBox chkPreLoad;
    private System.Windows.Forms.GroupBox gbxPGMeter;
    private System.Windows.Forms.TextBox tbxPGRefresh;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.CheckBox chkPGMeter;
    /// <summary>
    /// Limited to 1 through 50 by the designer; its value reaches the saved file only through
    /// tbxPGRefresh, which trbPGRefresh_Scroll keeps in step.
    /// </summary>
    private System.Windows.Forms.TrackBar trbPGRefresh;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.Label label5;
    /// <summary>
    /// Set by every change handler, cleared at the end of arxPrefs_Load and in btnSave_Click, and
    /// read by arxPrefs_FormClosing to decide whether to ask before closing.
    /// </summary>
    private	bool isDirty = false;
    private System.ComponentModel.IContainer components = null;
		
		/// <summary>
		/// InitializeComponent also wires every event handler, so arxPrefs_Load runs later, when
		/// the form is first shown, not here.
		/// </summary>
		public arxPrefs()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
		}
		
    /// <summary>
    /// Appends a Temp subfolder to the chosen folder, so picking folder X stores X\Temp; no folder
    /// is created here. Setting the text fires arxPrefs_Changed, which marks the form dirty; Cancel
    /// leaves the box unchanged.
    /// </summary>
    private void btnBrowse_Click(object sender, System.EventArgs e)
    {
      fbdBrowser.Description = "Browse to Temp folder location...";
      fbdBrowser.ShowNewFolderButton = true;
      if (fbdBrowser.ShowDialog() == DialogResult.OK)
      {
        tbxTempLoc.Text = fbdBrowser.SelectedPath + "\\Temp";
      }
    }
    
    /// <summary>
    /// The sender's Tag names the game whose controls are filled, so one handler serves every game
    /// Browse button. New folders are turned off because an existing install folder is expected.
    /// </summary>
    private void btnGame_Click(object sender, System.EventArgs e)
    {
      Button tmpBtn  = (Button)sender;
      string tmpGame = tmpBtn.Tag.ToString();
      fbdBrowser.Description = "Browse to Install Directory...";
      fbdBrowser.ShowNewFolderButton = false;
      if (fbdBrowser.ShowDialog() == DialogResult.OK)
      {
        // For the matching code it hides the Browse button, checks the box, enables the path box
        // and fills it. Checking fires chkGame_CheckedChanged and the new text fires
        // arxPrefs_Changed, both of which mark the form dirty. A Tag with no case changes nothing.
        switch (tmpGame)
        {
          case "AC1":
            btnAC1.Visible = false;
            chkAC1.Checked = true;
            tbxAC1.Enabled = true;
            tbxAC1.Text    = fbdBrowser.SelectedPath;
            break;
          case "AC2":
            btnAC2.Visible = false;
            chkAC2.Checked = true;
            tbxAC2.Enabled = true;
            tbxAC2.Text = fbdBrowser.SelectedPath;
            break;
          case "AC3":
            btnAC3.Visible = false;
            chkAC3.Checked = true;
            tbxAC3.Enabled = true;
            tbxAC3.Text    = fbdBrowser.SelectedPath;
            break;
          case "AC4":
            btnAC4.Visible = false;
            chkAC4.Checked = true;
            tbxAC4.Enabled = true;
            tbxAC4.Text    = fbdBrowser.SelectedPath;
            break;
          case "ACB":
            btnACB.Visible = false;
            chkACB.Checked = true;
            tbxACB.Enabled = true;
            tbxACB.Text    = fbdBrowser.SelectedPath;
            break;
          case "ACL":
            btnACL.Visible = false;
            chkACL.Checked = true;
            tbxACL.Enabled = true;
            tbxACL.Text    = fbdBrowser.SelectedPath;
            break;
          case "ACR":
            btnACR.Visible = false;
            chkACR.Checked = true;
            tbxACR.Enabled = true;
            tbxACR.Text    = fbdBrowser.SelectedPath;
            break;
          case "ACS":
            btnACS.Visible = false;
            chkACS.Checked = true;
            tbxACS.Enabled = true;
            tbxACS.Text    = fbdBrowser.SelectedPath;
            break;
          case "ACT":
            btnACT.Visible = false;
            chkACT.Checked = true;
            tbxACT.Enabled = true;
            tbxACT.Text    = fbdBrowser.SelectedPath;
            break;
          case "ACU":
            btnACU.Visible = false;
            chkACU.Checked = true;
            tbxACU.Enabled = true;
            tbxACU.Text  = fbdBrowser.SelectedPath;
            break;
          case "FH":
            btnFH.Visible = false;
            chkFH.Checked = true;
            tbxFH.Enabled = true;
            tbxFH.Text    = fbdBrowser.SelectedPath;
            break;
          case "GRW":
            btnGRW.Visible = false;
            chkGRW.Checked = true;
            tbxGRW.Enabled = true;
            tbxGRW.Text    = fbdBrowser.SelectedPath;
            break;
          case "POP":
            btnPOP.Visible = false;
            chkPOP.Checked = true;
            tbxPOP.Enabled = true;
            tbxPOP.Text    = fbdBrowser.SelectedPath;
            break;
          case "RSS":
            btnRSS.Visible = false;
            chkRSS.Checked = true;
            tbxRSS.Enabled = true;
            tbxRSS.Text    = fbdBrowser.SelectedPath;
            break;
          case "STP":
            btnSTP.Visible = false;
            chkSTP.Checked = true;
            tbxSTP.Enabled = true;
            tbxSTP.Text = fbdBrowser.SelectedPath;
            break;
          case "TFS":
            btnTFS.Visible = false;
            chkTFS.Checked = true;
            tbxTFS.Enabled = true;
            tbxTFS.Text    = fbdBrowser.SelectedPath;
            break;
        }
      }
    }
    
    /// <summary>
    /// Writes the current state of the controls, not the arxForm fields, so anything shown in the
    /// dialog is what gets saved.
    /// </summary>
    private void btnSave_Click(object sender, System.EventArgs e)
    {
      // The file arxForm.arxLoadPrefs reads; its folder is made when the main window first starts.
      string tmpPrefsFile    = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\TBotR\\ARchive_neXt\\prefs.arx";
      // FileMode.Create replaces any earlier contents, so the file holds only the lines written
      // below. A missing folder makes this constructor throw, and nothing in this method catches
      // it.
      FileStream prefsStream = new FileStream(tmpPrefsFile, FileMode.Create, FileAccess.Write, FileShare.None);
      StreamWriter arxWriter = new StreamWriter(prefsStream);
      // Each general line is a section letter, an item number and a value; booleans come out as
      // True or False from bool.ToString.
      arxWriter.WriteLine("S,1,"     + chkPreLoad.Checked.ToString());
      arxWriter.WriteLine("T,1,"     + tbxTempLoc.Text);
      arxWriter.WriteLine("T,2,"     + chkDelTemp.Checked.ToString());
      arxWriter.WriteLine("V,2,"     + chkOnlyKnown.Checked.ToString());
      // The colour is written as four comma-separated fields in the order A,R,G,B; the designer
      // default CornflowerBlue gives V,3,255,100,149,237.
      arxWriter.WriteLine("V,3,"     + pbxClrImgVwr.BackColor.A + "," + pbxClrImgVwr.BackColor.R + "," + pbxClrImgVwr.BackColor.G + "," + pbxClrImgVwr.BackColor.B);
      arxWriter.WriteLine("V,6,"     + chkPGMeter.Checked.ToString());
      arxWriter.WriteLine("V,7,"     + tbxPGRefresh.Text);
      // A game with an empty path gets no line at all, even if its box is checked. Each G line is
      // G, checked state, display name, path and code, for example G,True,Prince of
      // Persia,<path>,POP.
      if (tbxAC1.Text != "") 
        arxWriter.WriteLine("G,"     + chkAC1.Checked.ToString() + ",Assassin's Creed,"             + tbxAC1.Text + ",AC1");
      if (tbxAC2.Text != "")
        arxWriter.WriteLine("G,"     + chkAC2.Checked.ToString() + ",Assassin's Creed II,"          + tbxAC2.Text + ",AC2");
      if (tbxAC3.Text != "")
        arxWriter.WriteLine("G,"     + chkAC3.Checked.ToString() + ",Assassin's Creed III,"         + tbxAC3.Text + ",AC3");
      if (tbxAC4.Text != "")
        arxWriter.WriteLine("G,"     + chkAC4.Checked.ToString() + ",Assassin's Creed IV:Black Flag," + tbxAC4.Text + ",AC4");
      if (tbxACB.Text != "")
        arxWriter.WriteLine("G,"     + chkACB.Checked.ToString() + ",Assassin's Creed:Brotherhood,"   + tbxACB.Text + ",ACB");
      if (tbxACL.Text != "")
        arxWriter.WriteLine("G,"     + chkACL.Checked.ToString() + ",Assassin's Creed:Liberation,"    + tbxACL.Text + ",ACL");
      if (tbxACR.Text != "")
        arxWriter.WriteLine("G,"     + chkACR.Checked.ToString() + ",Assassin's Creed:Revelations,"   + tbxACR.Text + ",ACR");
      if (tbxACS.Text != "")
        arxWriter.WriteLine("G,"     + chkACS.Checked.ToString() + ",Assassin's Creed:Syndicate,"     + tbxACS.Text + ",ACS");
      if (tbxACT.Text != "")
        arxWriter.WriteLine("G,"     + chkACT.Checked.ToString() + ",Assassin's Creed:Rogue,"         + tbxACT.Text + ",ACT");
      if (tbxACU.Text != "")
        arxWriter.WriteLine("G,"     + chkACU.Checked.ToString() + ",Assassin's Creed:Unity,"         + tbxACU.Text + ",ACU");
      if (tbxFH.Text != "")
        arxWriter.WriteLine("G,"     + chkFH.Checked.ToString() + ",For Honor,"                       + tbxFH.Text + ",FH");
      if (tbxGRW.Text != "")
        arxWriter.WriteLine("G,"     + chkGRW.Checked.ToString() + ",Ghost Recon:Wildlands,"          + tbxGRW.Text + ",GRW");
      if (tbxPOP.Text != "")
        arxWriter.WriteLine("G,"     + chkPOP.Checked.ToString() + ",Prince of Persia,"               + tbxPOP.Text + ",POP");
      if (tbxRSS.Text != "")
        arxWriter.WriteLine("G,"     + chkRSS.Checked.ToString() + ",Rainbow Six Siege,"              + tbxRSS.Text + ",RSS");
      if (tbxSTP.Text != "")
        arxWriter.WriteLine("G,"     + chkSTP.Checked.ToString() + ",Steep,"                          + tbxSTP.Text + ",STP");
      if (tbxTFS.Text != "")
        arxWriter.WriteLine("G,"     + chkTFS.Checked.ToString() + ",PoP: The Forgotten Sands,"       + tbxTFS.Text + ",TFS");
      // Closing the StreamWriter also closes prefsStream underneath it, so the data is on disk
      // before the flags below change.
      arxWriter.Flush();
      arxWriter.Close();
      prefsStream.Close();
      // isDirty must be cleared before Close, otherwise arxPrefs_FormClosing would warn about
      // unsaved changes that were just written; arxForm.reload is a static flag set for the main
      // window.
      isDirty = false;
      arxForm.reload = true;
      this.Close();
    }
    
    /// <summary>
    /// Any game check box change marks the form dirty and enables Save. It then looks one level
    /// below each control of gbxGameLoc, inside that control's own Controls, for a CheckBox with
    /// the same Tag other than the sender. It gives any such box the sender's checked state as its
    /// Enabled state.
    /// </summary>
    private void chkGame_CheckedChanged(object sender, System.EventArgs e)
    {
      bool tmpChecked;
      CheckBox tmpChk = (CheckBox)sender;
      tmpChecked = tmpChk.Checked;
      string tmpGame = tmpChk.Tag.ToString();
      isDirty = true;
      btnSave.Enabled = true;
      if (tmpChecked)
      {
        foreach (Control tmpCont in gbxGameLoc.Controls)
        {
          foreach (Control tmpBox in tmpCont.Controls)
          {
            if (tmpBox.GetType() == typeof(CheckBox))
            {
              if (tmpBox.Tag.ToString() == tmpGame)
              {
                if (tmpBox != tmpChk) { tmpBox.Enabled = true; }
              }
            }
          }
        }
      }
      else
      {
        foreach (Control tmpCont in gbxGameLoc.Controls)
        {
          foreach (Control tmpBox in tmpCont.Controls)
          {
            if (tmpBox.GetType() == typeof(CheckBox))
            {
              if (tmpBox.Tag.ToString() == tmpGame)
              {
                if (tmpBox != tmpChk) { tmpBox.Enabled = false; }
              }
            }
          }
        }
      }
    }
    
    /// <summary>
    /// The refresh-rate slider is enabled only while the meter box is checked. This also runs when
    /// arxPrefs_Load changes chkPGMeter.Checked, so the slider matches the loaded value.
    /// </summary>
    private void chkPGMeter_CheckStateChanged(object sender, System.EventArgs e)
    {
      CheckBox tmpChkBox  = (CheckBox)sender;
      trbPGRefresh.Enabled = tmpChkBox.Checked;
    }
    
    /// <summary>
    /// Shared handler for the text, check box and colour change events; Save stays disabled from
    /// the designer until one of them fires.
    /// </summary>
    private void arxPrefs_Changed(object sender, System.EventArgs e)
    {
      isDirty = true;
      btnSave.Enabled = true;
    }
    
    /// <summary>
    /// Runs for every close, including the one from btnSave_Click, which clears isDirty first. With
    /// edits pending, Yes discards them and lets the form close; No sets e.Cancel so the dialog
    /// stays open.
    /// </summary>
    private void arxPrefs_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
    {
      DialogResult tmpDR;
      if (isDirty)
      {
        tmpDR = MessageBox.Show("You have unsaved changes.  Closing will cancel those changes.\n" +
                                "Do you wish to cancel your changes?"                             ,
                                "Cancel Changes",
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Exclamation);
        if (tmpDR == DialogResult.No)
        {
          e.Cancel = true;
        }
      }
    }
    
    /// <summary>
    /// Copies the main window's current settings into the controls, then shows Browse buttons only
    /// for games without a path.
    /// </summary>
    private void arxPrefs_Load(object sender, System.EventArgs e)
    {
      bool tmpShowBrowse = false;
      string[] tmpLine;
      string[] tmpDelim = {","};
      // These assignments can fire the change handlers and set isDirty; the flag is cleared again
      // at the end of this method.
      chkPreLoad.Checked    = arxForm.preLoad;
      tbxTempLoc.Text       = arxForm.tempDir;
      chkDelTemp.Checked    = arxForm.delTemp;
      chkOnlyKnown.Checked  = arxForm.showKnown;
      pbxClrImgVwr.BackColor = arxForm.backColor;
      chkPGMeter.Checked    = arxForm.pgMeter;
      tbxPGRefresh.Text     = arxForm.pgRefresh.ToString();
      // Setting Value does not raise Scroll, so the text box is filled separately above. A stored
      // rate outside 1 to 50 makes TrackBar throw, and that call is outside the try.
      trbPGRefresh.Value    = arxForm.pgRefresh;
      if (arxForm.lstGames != null)
      {
        try
        {
          foreach (string tmpGames in arxForm.lstGames)
          {
            // Each entry holds checked state, path and game code, for example True,<path>,AC2.
            tmpLine = tmpGames.Split(tmpDelim, StringSplitOptions.None);
            // The code is lowercased so AC2 and ac2 both match; entries with an unknown code are
            // skipped.
            switch (tmpLine[2].ToLower())
            {
              case "ac1":
                chkAC1.Checked = Convert.ToBoolean(tmpLine[0]);
                tbxAC1.Text    = tmpLine[1];
                break;
              case "ac2":
                chkAC2.Checked = Convert.ToBoolean(tmpLine[0]);
                tbxAC2.Text    = tmpLine[1];
                break;
              case "ac3":
                chkAC3.Checked = Convert.ToBoolean(tmpLine[0]);
                tbxAC3.Text    = tmpLine[1];
                break;
              case "ac4":
                chkAC4.Checked = Convert.ToBoolean(tmpLine[0]);
                tbxAC4.Text    = tmpLine[1];
                break;
              case "acb":
                chkACB.Checked = Convert.ToBoolean(tmpLine[0]);
                tbxACB.Text    = tmpLine[1];
                break;
              case "acl":
                chkACL.Checked = Convert.ToBoolean(tmpLine[0]);
                tbxACL.Text    = tmpLine[1];
                break;
              case "acr":
                chkACR.Checked = Convert.ToBoolean(tmpLine[0]);
                tbxACR.Text    = tmpLine[1];
                break;
              case "acs":
                chkACS.Checked = Convert.ToBoolean(tmpLine[0]);
                tbxACS.Text    = tmpLine[1];
                break;
              case "act":
                chkACT.Checked = Convert.ToBoolean(tmpLine[0]);
                tbxACT.Text    = tmpLine[1];
                break;
              case "acu":
                chkACU.Checked = Convert.ToBoolean(tmpLine[0]);
                tbxACU.Text    = tmpLine[1];
                break;
              case "fh":
                chkFH.Checked = Convert.ToBoolean(tmpLine[0]);
                tbxFH.Text    = tmpLine[1];
                break;
              case "grw":
                chkGRW.Checked = Convert.ToBoolean(tmpLine[0]);
                tbxGRW.Text    = tmpLine[1];
                break;
              case "pop":
                chkPOP.Checked = Convert.ToBoolean(tmpLine[0]);
                tbxPOP.Text    = tmpLine[1];
                break;
              case "rss":
                chkRSS.Checked = Convert.ToBoolean(tmpLine[0]);
                tbxRSS.Text    = tmpLine[1];
                break;
              case "stp":
                chkSTP.Checked = Convert.ToBoolean(tmpLine[0]);
                tbxSTP.Text    = tmpLine[1];
                break;
              case "tfs":
                chkTFS.Checked = Convert.ToBoolean(tmpLine[0]);
                tbxTFS.Text    = tmpLine[1];
                break;
            }
          }
        }
        catch (System.Exception f) 
        {
          // A line with fewer than three fields, or with a checked state that is not True or False
          // in any case, throws above. Games read before it keep their values, and the rest of the
          // list is skipped.
          MessageBox.Show("Error loading preferences!"      + "\n\n" +
                          f.Message + "\n\n" + f.StackTrace, 
                          "Load Error",
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Error);
        }
      }
      // Only direct children of gbxGameLoc are scanned. Each Browse button is visible only while
      // its path box is empty, so an empty tbxAC1 shows btnAC1 and a filled tbxAC2 hides btnAC2.
      foreach (Control tmpCont in new Control[] { gbxGameLoc })
      {
        foreach (Control tmpBox in tmpCont.Controls)
        {
          if (tmpBox.GetType() == typeof(System.Windows.Forms.TextBox))
          {
            if (tmpBox.Text == "") { tmpShowBrowse = true; } else { tmpShowBrowse = false; }
            switch (tmpBox.Tag.ToString())
            {
              case "AC1":
                btnAC1.Visible = tmpShowBrowse;
                break;
              case "AC2":
                btnAC2.Visible = tmpShowBrowse;
                break;
              case "AC3":
                btnAC3.Visible = tmpShowBrowse;
                break;
              case "AC4":
                btnAC4.Visible = tmpShowBrowse;
                break;
              case "ACB":
                btnACB.Visible = tmpShowBrowse;
                break;
              case "ACL":
                btnACL.Visible = tmpShowBrowse;
                break;
              case "ACR":
                btnACR.Visible = tmpShowBrowse;
                break;
              case "ACS":
                btnACS.Visible = tmpShowBrowse;
                break;
              case "ACT":
                btnACT.Visible = tmpShowBrowse;
                break;
              case "ACU":
                btnACU.Visible = tmpShowBrowse;
                break;
              case "FH":
                btnFH.Visible = tmpShowBrowse;
                break;
              case "GRW":
                btnGRW.Visible = tmpShowBrowse;
                break;
              case "POP":
                btnPOP.Visible = tmpShowBrowse;
                break;
              case "RSS":
                btnRSS.Visible = tmpShowBrowse;
                break;
              case "STP":
                btnSTP.Visible = tmpShowBrowse;
                break;
              case "TFS":
                btnTFS.Visible = tmpShowBrowse;
                break;
            }
          }
        }
      }
      // Clears the dirty flag that the assignments above raised through the change handlers, so
      // closing straight after opening does not prompt.
      isDirty = false;
    }
    
    /// <summary>
    /// Cancel leaves the swatch unchanged; a new colour fires BackColorChanged, which
    /// arxPrefs_Changed handles, and btnSave_Click saves the swatch's BackColor.
    /// </summary>
    private void pbxClrImgVwr_Click(object sender, System.EventArgs e)
    {
      if (clrColorDialog.ShowDialog() == DialogResult.OK)
      {
        pbxClrImgVwr.BackColor = clrColorDialog.Color;
      }
    }
    
    /// <summary>
    /// The read-only text box is what btnSave_Click saves, and its TextChanged marks the form
    /// dirty, so slider moves reach the file only through this copy.
    /// </summary>
    private void trbPGRefresh_Scroll(object sender, System.EventArgs e)
    {
      TrackBar tmpTrackBar = (TrackBar)sender;
      tbxPGRefresh.Text    = tmpTrackBar.Value.ToString();
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      // The components container is disposed only on an explicit Dispose, not from the finalizer;
      // the null check covers the case where it was never assigned.
      if( disposing )
      {
        if (components != null) 
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
			this.gbxOptions = new System.Windows.Forms.GroupBox();
			this.chkDelTemp = new System.Windows.Forms.CheckBox();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.tbxTempLoc = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.gbxPGMeter = new System.Windows.Forms.GroupBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.tbxPGRefresh = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.chkPGMeter = new System.Windows.Forms.CheckBox();
			this.trbPGRefresh = new System.Windows.Forms.TrackBar();
			this.pbxClrImgVwr = new System.Windows.Forms.PictureBox();
			this.label2 = new System.Windows.Forms.Label();
			this.chkOnlyKnown = new System.Windows.Forms.CheckBox();
			this.gbxGameLoc = new System.Windows.Forms.GroupBox();
			this.tbxSTP = new System.Windows.Forms.TextBox();
			this.btnSTP = new System.Windows.Forms.Button();
			this.chkSTP = new System.Windows.Forms.CheckBox();
			this.tbxGRW = new System.Windows.Forms.TextBox();
			this.btnGRW = new System.Windows.Forms.Button();
			this.chkGRW = new System.Windows.Forms.CheckBox();
			this.tbxFH = new System.Windows.Forms.TextBox();
			this.btnFH = new System.Windows.Forms.Button();
			this.chkFH = new System.Windows.Forms.CheckBox();
			this.chkAC1 = new System.Windows.Forms.CheckBox();
			this.chkRSS = new System.Windows.Forms.CheckBox();
			this.btnTFS = new System.Windows.Forms.Button();
			this.tbxACL = new System.Windows.Forms.TextBox();
			this.tbxTFS = new System.Windows.Forms.TextBox();
			this.btnRSS = new System.Windows.Forms.Button();
			this.tbxPOP = new System.Windows.Forms.TextBox();
			this.tbxACT = new System.Windows.Forms.TextBox();
			this.btnACB = new System.Windows.Forms.Button();
			this.chkAC3 = new System.Windows.Forms.CheckBox();
			this.tbxACB = new System.Windows.Forms.TextBox();
			this.btnACL = new System.Windows.Forms.Button();
			this.btnACU = new System.Windows.Forms.Button();
			this.tbxAC1 = new System.Windows.Forms.TextBox();
			this.chkPOP = new System.Windows.Forms.CheckBox();
			this.btnAC3 = new System.Windows.Forms.Button();
			this.tbxACS = new System.Windows.Forms.TextBox();
			this.chkACR = new System.Windows.Forms.CheckBox();
			this.btnPOP = new System.Windows.Forms.Button();
			this.tbxRSS = new System.Windows.Forms.TextBox();
			this.tbxACR = new System.Windows.Forms.TextBox();
			this.btnACT = new System.Windows.Forms.Button();
			this.btnAC2 = new System.Windows.Forms.Button();
			this.chkACL = new System.Windows.Forms.CheckBox();
			this.tbxACU = new System.Windows.Forms.TextBox();
			this.tbxAC4 = new System.Windows.Forms.TextBox();
			this.chkACU = new System.Windows.Forms.CheckBox();
			this.btnAC1 = new System.Windows.Forms.Button();
			this.btnACS = new System.Windows.Forms.Button();
			this.tbxAC3 = new System.Windows.Forms.TextBox();
			this.chkTFS = new System.Windows.Forms.CheckBox();
			this.chkACB = new System.Windows.Forms.CheckBox();
			this.chkAC2 = new System.Windows.Forms.CheckBox();
			this.chkACS = new System.Windows.Forms.CheckBox();
			this.btnACR = new System.Windows.Forms.Button();
			this.chkACT = new System.Windows.Forms.CheckBox();
			this.tbxAC2 = new System.Windows.Forms.TextBox();
			this.chkAC4 = new System.Windows.Forms.CheckBox();
			this.btnAC4 = new System.Windows.Forms.Button();
			this.clrColorDialog = new System.Windows.Forms.ColorDialog();
			this.btnSave = new System.Windows.Forms.Button();
			this.fbdBrowser = new System.Windows.Forms.FolderBrowserDialog();
			this.gbxStartup = new System.Windows.Forms.GroupBox();
			this.label3 = new System.Windows.Forms.Label();
			this.chkPreLoad = new System.Windows.Forms.CheckBox();
			this.gbxOptions.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.gbxPGMeter.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.trbPGRefresh)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pbxClrImgVwr)).BeginInit();
			this.gbxGameLoc.SuspendLayout();
			this.gbxStartup.SuspendLayout();
			this.SuspendLayout();
			// 
			// gbxOptions
			// 
			this.gbxOptions.Controls.Add(this.chkDelTemp);
			this.gbxOptions.Controls.Add(this.btnBrowse);
			this.gbxOptions.Controls.Add(this.tbxTempLoc);
			this.gbxOptions.Controls.Add(this.label1);
			this.gbxOptions.Location = new System.Drawing.Point(11, 103);
			this.gbxOptions.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.gbxOptions.Name = "gbxOptions";
			this.gbxOptions.Padding = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.gbxOptions.Size = new System.Drawing.Size(320, 85);
			this.gbxOptions.TabIndex = 0;
			this.gbxOptions.TabStop = false;
			this.gbxOptions.Text = "Temp Options";
			// 
			// chkDelTemp
			// 
			this.chkDelTemp.AutoSize = true;
			this.chkDelTemp.Checked = true;
			this.chkDelTemp.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkDelTemp.Location = new System.Drawing.Point(4, 61);
			this.chkDelTemp.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.chkDelTemp.Name = "chkDelTemp";
			this.chkDelTemp.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.chkDelTemp.Size = new System.Drawing.Size(206, 18);
			this.chkDelTemp.TabIndex = 3;
			this.chkDelTemp.Text = "Delete Temp folder when exiting.";
			this.chkDelTemp.UseVisualStyleBackColor = true;
			this.chkDelTemp.CheckedChanged += new System.EventHandler(this.arxPrefs_Changed);
			// 
			// btnBrowse
			// 
			this.btnBrowse.AutoSize = true;
			this.btnBrowse.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnBrowse.Location = new System.Drawing.Point(258, 31);
			this.btnBrowse.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.btnBrowse.Size = new System.Drawing.Size(57, 24);
			this.btnBrowse.TabIndex = 2;
			this.btnBrowse.Text = "Browse";
			this.btnBrowse.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnBrowse.UseVisualStyleBackColor = true;
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// tbxTempLoc
			// 
			this.tbxTempLoc.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbxTempLoc.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbxTempLoc.Location = new System.Drawing.Point(4, 33);
			this.tbxTempLoc.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.tbxTempLoc.Name = "tbxTempLoc";
			this.tbxTempLoc.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.tbxTempLoc.Size = new System.Drawing.Size(250, 22);
			this.tbxTempLoc.TabIndex = 1;
			this.tbxTempLoc.WordWrap = false;
			this.tbxTempLoc.TextChanged += new System.EventHandler(this.arxPrefs_Changed);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(4, 17);
			this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.label1.Name = "label1";
			this.label1.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.label1.Size = new System.Drawing.Size(111, 14);
			this.label1.TabIndex = 0;
			this.label1.Text = "Temp File Location:";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.gbxPGMeter);
			this.groupBox1.Controls.Add(this.pbxClrImgVwr);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.chkOnlyKnown);
			this.groupBox1.Location = new System.Drawing.Point(336, 12);
			this.groupBox1.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Padding = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.groupBox1.Size = new System.Drawing.Size(624, 176);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "View Options";
			// 
			// gbxPGMeter
			// 
			this.gbxPGMeter.Controls.Add(this.label6);
			this.gbxPGMeter.Controls.Add(this.label5);
			this.gbxPGMeter.Controls.Add(this.tbxPGRefresh);
			this.gbxPGMeter.Controls.Add(this.label4);
			this.gbxPGMeter.Controls.Add(this.chkPGMeter);
			this.gbxPGMeter.Controls.Add(this.trbPGRefresh);
			this.gbxPGMeter.Location = new System.Drawing.Point(218, 21);
			this.gbxPGMeter.Name = "gbxPGMeter";
			this.gbxPGMeter.Size = new System.Drawing.Size(401, 110);
			this.gbxPGMeter.TabIndex = 11;
			this.gbxPGMeter.TabStop = false;
			this.gbxPGMeter.Text = "Progress Meter";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(376, 90);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(19, 14);
			this.label6.TabIndex = 12;
			this.label6.Text = "50";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(34, 90);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(13, 14);
			this.label5.TabIndex = 12;
			this.label5.Text = "1";
			// 
			// tbxPGRefresh
			// 
			this.tbxPGRefresh.Location = new System.Drawing.Point(6, 59);
			this.tbxPGRefresh.MaxLength = 2;
			this.tbxPGRefresh.Name = "tbxPGRefresh";
			this.tbxPGRefresh.ReadOnly = true;
			this.tbxPGRefresh.Size = new System.Drawing.Size(25, 22);
			this.tbxPGRefresh.TabIndex = 13;
			this.tbxPGRefresh.Text = "5";
			this.tbxPGRefresh.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.tbxPGRefresh.TextChanged += new System.EventHandler(this.arxPrefs_Changed);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(6, 42);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(161, 14);
			this.label4.TabIndex = 12;
			this.label4.Text = "Progress Meter Refresh Rate";
			// 
			// chkPGMeter
			// 
			this.chkPGMeter.AutoSize = true;
			this.chkPGMeter.Checked = true;
			this.chkPGMeter.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkPGMeter.Location = new System.Drawing.Point(6, 21);
			this.chkPGMeter.Name = "chkPGMeter";
			this.chkPGMeter.Size = new System.Drawing.Size(151, 18);
			this.chkPGMeter.TabIndex = 11;
			this.chkPGMeter.Text = "Turn Progress Meter On";
			this.chkPGMeter.UseVisualStyleBackColor = true;
			this.chkPGMeter.CheckedChanged += new System.EventHandler(this.arxPrefs_Changed);
			this.chkPGMeter.CheckStateChanged += new System.EventHandler(this.chkPGMeter_CheckStateChanged);
			// 
			// trbPGRefresh
			// 
			this.trbPGRefresh.Location = new System.Drawing.Point(37, 59);
			this.trbPGRefresh.Maximum = 50;
			this.trbPGRefresh.Minimum = 1;
			this.trbPGRefresh.Name = "trbPGRefresh";
			this.trbPGRefresh.Size = new System.Drawing.Size(358, 45);
			this.trbPGRefresh.TabIndex = 10;
			this.trbPGRefresh.Value = 5;
			this.trbPGRefresh.Scroll += new System.EventHandler(this.trbPGRefresh_Scroll);
			// 
			// pbxClrImgVwr
			// 
			this.pbxClrImgVwr.BackColor = System.Drawing.Color.CornflowerBlue;
			this.pbxClrImgVwr.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbxClrImgVwr.Location = new System.Drawing.Point(193, 40);
			this.pbxClrImgVwr.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.pbxClrImgVwr.Name = "pbxClrImgVwr";
			this.pbxClrImgVwr.Size = new System.Drawing.Size(20, 20);
			this.pbxClrImgVwr.TabIndex = 9;
			this.pbxClrImgVwr.TabStop = false;
			this.pbxClrImgVwr.BackColorChanged += new System.EventHandler(this.arxPrefs_Changed);
			this.pbxClrImgVwr.Click += new System.EventHandler(this.pbxClrImgVwr_Click);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(4, 43);
			this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
			this.label2.Name = "label2";
			this.label2.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.label2.Size = new System.Drawing.Size(185, 14);
			this.label2.TabIndex = 2;
			this.label2.Text = "Image Viewer Background Color: ";
			// 
			// chkOnlyKnown
			// 
			this.chkOnlyKnown.AutoSize = true;
			this.chkOnlyKnown.Checked = true;
			this.chkOnlyKnown.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkOnlyKnown.Location = new System.Drawing.Point(4, 21);
			this.chkOnlyKnown.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.chkOnlyKnown.Name = "chkOnlyKnown";
			this.chkOnlyKnown.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.chkOnlyKnown.Size = new System.Drawing.Size(151, 18);
			this.chkOnlyKnown.TabIndex = 1;
			this.chkOnlyKnown.Text = "Show Only Known Files";
			this.chkOnlyKnown.UseVisualStyleBackColor = true;
			this.chkOnlyKnown.CheckedChanged += new System.EventHandler(this.arxPrefs_Changed);
			// 
			// gbxGameLoc
			// 
			this.gbxGameLoc.Controls.Add(this.tbxSTP);
			this.gbxGameLoc.Controls.Add(this.btnSTP);
			this.gbxGameLoc.Controls.Add(this.chkSTP);
			this.gbxGameLoc.Controls.Add(this.tbxGRW);
			this.gbxGameLoc.Controls.Add(this.btnGRW);
			this.gbxGameLoc.Controls.Add(this.chkGRW);
			this.gbxGameLoc.Controls.Add(this.tbxFH);
			this.gbxGameLoc.Controls.Add(this.btnFH);
			this.gbxGameLoc.Controls.Add(this.chkFH);
			this.gbxGameLoc.Controls.Add(this.chkAC1);
			this.gbxGameLoc.Controls.Add(this.chkRSS);
			this.gbxGameLoc.Controls.Add(this.btnTFS);
			this.gbxGameLoc.Controls.Add(this.tbxACL);
			this.gbxGameLoc.Controls.Add(this.tbxTFS);
			this.gbxGameLoc.Controls.Add(this.btnRSS);
			this.gbxGameLoc.Controls.Add(this.tbxPOP);
			this.gbxGameLoc.Controls.Add(this.tbxACT);
			this.gbxGameLoc.Controls.Add(this.btnACB);
			this.gbxGameLoc.Controls.Add(this.chkAC3);
			this.gbxGameLoc.Controls.Add(this.tbxACB);
			this.gbxGameLoc.Controls.Add(this.btnACL);
			this.gbxGameLoc.Controls.Add(this.btnACU);
			this.gbxGameLoc.Controls.Add(this.tbxAC1);
			this.gbxGameLoc.Controls.Add(this.chkPOP);
			this.gbxGameLoc.Controls.Add(this.btnAC3);
			this.gbxGameLoc.Controls.Add(this.tbxACS);
			this.gbxGameLoc.Controls.Add(this.chkACR);
			this.gbxGameLoc.Controls.Add(this.btnPOP);
			this.gbxGameLoc.Controls.Add(this.tbxRSS);
			this.gbxGameLoc.Controls.Add(this.tbxACR);
			this.gbxGameLoc.Controls.Add(this.btnACT);
			this.gbxGameLoc.Controls.Add(this.btnAC2);
			this.gbxGameLoc.Controls.Add(this.chkACL);
			this.gbxGameLoc.Controls.Add(this.tbxACU);
			this.gbxGameLoc.Controls.Add(this.tbxAC4);
			this.gbxGameLoc.Controls.Add(this.chkACU);
			this.gbxGameLoc.Controls.Add(this.btnAC1);
			this.gbxGameLoc.Controls.Add(this.btnACS);
			this.gbxGameLoc.Controls.Add(this.tbxAC3);
			this.gbxGameLoc.Controls.Add(this.chkTFS);
			this.gbxGameLoc.Controls.Add(this.chkACB);
			this.gbxGameLoc.Controls.Add(this.chkAC2);
			this.gbxGameLoc.Controls.Add(this.chkACS);
			this.gbxGameLoc.Controls.Add(this.btnACR);
			this.gbxGameLoc.Controls.Add(this.chkACT);
			this.gbxGameLoc.Controls.Add(this.tbxAC2);
			this.gbxGameLoc.Controls.Add(this.chkAC4);
			this.gbxGameLoc.Controls.Add(this.btnAC4);
			this.gbxGameLoc.Location = new System.Drawing.Point(11, 194);
			this.gbxGameLoc.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.gbxGameLoc.Name = "gbxGameLoc";
			this.gbxGameLoc.Padding = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.gbxGameLoc.Size = new System.Drawing.Size(949, 315);
			this.gbxGameLoc.TabIndex = 2;
			this.gbxGameLoc.TabStop = false;
			this.gbxGameLoc.Text = "Game Locations";
			// 
			// tbxSTP
			// 
			this.tbxSTP.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbxSTP.Enabled = false;
			this.tbxSTP.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbxSTP.Location = new System.Drawing.Point(634, 238);
			this.tbxSTP.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.tbxSTP.Name = "tbxSTP";
			this.tbxSTP.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.tbxSTP.Size = new System.Drawing.Size(250, 22);
			this.tbxSTP.TabIndex = 52;
			this.tbxSTP.Tag = "STP";
			this.tbxSTP.TextChanged += new System.EventHandler(this.arxPrefs_Changed);
			// 
			// btnSTP
			// 
			this.btnSTP.AutoSize = true;
			this.btnSTP.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.btnSTP.Enabled = false;
			this.btnSTP.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnSTP.Location = new System.Drawing.Point(888, 236);
			this.btnSTP.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.btnSTP.Name = "btnSTP";
			this.btnSTP.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.btnSTP.Size = new System.Drawing.Size(57, 24);
			this.btnSTP.TabIndex = 53;
			this.btnSTP.Tag = "STP";
			this.btnSTP.Text = "Browse";
			this.btnSTP.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnSTP.UseVisualStyleBackColor = true;
			this.btnSTP.Click += new System.EventHandler(this.btnGame_Click);
			// 
			// chkSTP
			// 
			this.chkSTP.AutoSize = true;
			this.chkSTP.Enabled = false;
			this.chkSTP.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkSTP.Location = new System.Drawing.Point(634, 217);
			this.chkSTP.Margin = new System.Windows.Forms.Padding(2, 3, 2, 0);
			this.chkSTP.Name = "chkSTP";
			this.chkSTP.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.chkSTP.Size = new System.Drawing.Size(57, 18);
			this.chkSTP.TabIndex = 51;
			this.chkSTP.Tag = "STP";
			this.chkSTP.Text = "Steep";
			this.chkSTP.UseVisualStyleBackColor = true;
			this.chkSTP.CheckedChanged += new System.EventHandler(this.chkGame_CheckedChanged);
			// 
			// tbxGRW
			// 
			this.tbxGRW.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbxGRW.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbxGRW.Location = new System.Drawing.Point(634, 42);
			this.tbxGRW.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.tbxGRW.Name = "tbxGRW";
			this.tbxGRW.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.tbxGRW.Size = new System.Drawing.Size(250, 22);
			this.tbxGRW.TabIndex = 49;
			this.tbxGRW.Tag = "GRW";
			this.tbxGRW.TextChanged += new System.EventHandler(this.arxPrefs_Changed);
			// 
			// btnGRW
			// 
			this.btnGRW.AutoSize = true;
			this.btnGRW.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.btnGRW.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnGRW.Location = new System.Drawing.Point(888, 40);
			this.btnGRW.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.btnGRW.Name = "btnGRW";
			this.btnGRW.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.btnGRW.Size = new System.Drawing.Size(57, 24);
			this.btnGRW.TabIndex = 50;
			this.btnGRW.Tag = "GRW";
			this.btnGRW.Text = "Browse";
			this.btnGRW.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnGRW.UseVisualStyleBackColor = true;
			this.btnGRW.Click += new System.EventHandler(this.btnGame_Click);
			// 
			// chkGRW
			// 
			this.chkGRW.AutoSize = true;
			this.chkGRW.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkGRW.Location = new System.Drawing.Point(634, 21);
			this.chkGRW.Margin = new System.Windows.Forms.Padding(2, 3, 2, 0);
			this.chkGRW.Name = "chkGRW";
			this.chkGRW.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.chkGRW.Size = new System.Drawing.Size(154, 18);
			this.chkGRW.TabIndex = 48;
			this.chkGRW.Tag = "GRW";
			this.chkGRW.Text = "Ghost Recon:Wildlands";
			this.chkGRW.UseVisualStyleBackColor = true;
			this.chkGRW.CheckedChanged += new System.EventHandler(this.chkGame_CheckedChanged);
			// 
			// tbxFH
			// 
			this.tbxFH.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbxFH.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbxFH.Location = new System.Drawing.Point(319, 238);
			this.tbxFH.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.tbxFH.Name = "tbxFH";
			this.tbxFH.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.tbxFH.Size = new System.Drawing.Size(250, 22);
			this.tbxFH.TabIndex = 46;
			this.tbxFH.Tag = "FH";
			this.tbxFH.TextChanged += new System.EventHandler(this.arxPrefs_Changed);
			// 
			// btnFH
			// 
			this.btnFH.AutoSize = true;
			this.btnFH.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.btnFH.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnFH.Location = new System.Drawing.Point(573, 236);
			this.btnFH.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.btnFH.Name = "btnFH";
			this.btnFH.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.btnFH.Size = new System.Drawing.Size(57, 24);
			this.btnFH.TabIndex = 47;
			this.btnFH.Tag = "FH";
			this.btnFH.Text = "Browse";
			this.btnFH.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnFH.UseVisualStyleBackColor = true;
			this.btnFH.Click += new System.EventHandler(this.btnGame_Click);
			// 
			// chkFH
			// 
			this.chkFH.AutoSize = true;
			this.chkFH.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkFH.Location = new System.Drawing.Point(319, 217);
			this.chkFH.Margin = new System.Windows.Forms.Padding(2, 3, 2, 0);
			this.chkFH.Name = "chkFH";
			this.chkFH.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.chkFH.Size = new System.Drawing.Size(79, 18);
			this.chkFH.TabIndex = 45;
			this.chkFH.Tag = "FH";
			this.chkFH.Text = "For Honor";
			this.chkFH.UseVisualStyleBackColor = true;
			this.chkFH.CheckedChanged += new System.EventHandler(this.chkGame_CheckedChanged);
			// 
			// chkAC1
			// 
			this.chkAC1.AutoSize = true;
			this.chkAC1.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkAC1.Location = new System.Drawing.Point(4, 21);
			this.chkAC1.Margin = new System.Windows.Forms.Padding(2, 3, 2, 0);
			this.chkAC1.Name = "chkAC1";
			this.chkAC1.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.chkAC1.Size = new System.Drawing.Size(118, 18);
			this.chkAC1.TabIndex = 0;
			this.chkAC1.Tag = "AC1";
			this.chkAC1.Text = "Assassin\'s Creed";
			this.chkAC1.UseVisualStyleBackColor = true;
			this.chkAC1.CheckedChanged += new System.EventHandler(this.chkGame_CheckedChanged);
			// 
			// chkRSS
			// 
			this.chkRSS.AutoSize = true;
			this.chkRSS.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkRSS.Location = new System.Drawing.Point(634, 168);
			this.chkRSS.Margin = new System.Windows.Forms.Padding(2, 3, 2, 0);
			this.chkRSS.Name = "chkRSS";
			this.chkRSS.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.chkRSS.Size = new System.Drawing.Size(125, 18);
			this.chkRSS.TabIndex = 42;
			this.chkRSS.Tag = "RSS";
			this.chkRSS.Text = "Rainbow Six Siege";
			this.chkRSS.UseVisualStyleBackColor = true;
			this.chkRSS.CheckedChanged += new System.EventHandler(this.chkGame_CheckedChanged);
			// 
			// btnTFS
			// 
			this.btnTFS.AutoSize = true;
			this.btnTFS.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.btnTFS.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnTFS.Location = new System.Drawing.Point(888, 138);
			this.btnTFS.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.btnTFS.Name = "btnTFS";
			this.btnTFS.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.btnTFS.Size = new System.Drawing.Size(57, 24);
			this.btnTFS.TabIndex = 29;
			this.btnTFS.Tag = "TFS";
			this.btnTFS.Text = "Browse";
			this.btnTFS.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnTFS.UseVisualStyleBackColor = true;
			this.btnTFS.Click += new System.EventHandler(this.btnGame_Click);
			// 
			// tbxACL
			// 
			this.tbxACL.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbxACL.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbxACL.Location = new System.Drawing.Point(319, 42);
			this.tbxACL.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.tbxACL.Name = "tbxACL";
			this.tbxACL.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.tbxACL.Size = new System.Drawing.Size(250, 22);
			this.tbxACL.TabIndex = 16;
			this.tbxACL.Tag = "ACL";
			this.tbxACL.TextChanged += new System.EventHandler(this.arxPrefs_Changed);
			// 
			// tbxTFS
			// 
			this.tbxTFS.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbxTFS.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbxTFS.Location = new System.Drawing.Point(634, 140);
			this.tbxTFS.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.tbxTFS.Name = "tbxTFS";
			this.tbxTFS.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.tbxTFS.Size = new System.Drawing.Size(250, 22);
			this.tbxTFS.TabIndex = 28;
			this.tbxTFS.Tag = "TFS";
			this.tbxTFS.TextChanged += new System.EventHandler(this.arxPrefs_Changed);
			// 
			// btnRSS
			// 
			this.btnRSS.AutoSize = true;
			this.btnRSS.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.btnRSS.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnRSS.Location = new System.Drawing.Point(888, 187);
			this.btnRSS.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.btnRSS.Name = "btnRSS";
			this.btnRSS.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.btnRSS.Size = new System.Drawing.Size(57, 24);
			this.btnRSS.TabIndex = 44;
			this.btnRSS.Tag = "RSS";
			this.btnRSS.Text = "Browse";
			this.btnRSS.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnRSS.UseVisualStyleBackColor = true;
			this.btnRSS.Click += new System.EventHandler(this.btnGame_Click);
			// 
			// tbxPOP
			// 
			this.tbxPOP.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbxPOP.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbxPOP.Location = new System.Drawing.Point(634, 91);
			this.tbxPOP.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.tbxPOP.Name = "tbxPOP";
			this.tbxPOP.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.tbxPOP.Size = new System.Drawing.Size(250, 22);
			this.tbxPOP.TabIndex = 25;
			this.tbxPOP.Tag = "POP";
			this.tbxPOP.TextChanged += new System.EventHandler(this.arxPrefs_Changed);
			// 
			// tbxACT
			// 
			this.tbxACT.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbxACT.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbxACT.Location = new System.Drawing.Point(319, 91);
			this.tbxACT.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.tbxACT.Name = "tbxACT";
			this.tbxACT.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.tbxACT.Size = new System.Drawing.Size(250, 22);
			this.tbxACT.TabIndex = 34;
			this.tbxACT.Tag = "ACT";
			this.tbxACT.TextChanged += new System.EventHandler(this.arxPrefs_Changed);
			// 
			// btnACB
			// 
			this.btnACB.AutoSize = true;
			this.btnACB.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.btnACB.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnACB.Location = new System.Drawing.Point(258, 138);
			this.btnACB.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.btnACB.Name = "btnACB";
			this.btnACB.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.btnACB.Size = new System.Drawing.Size(57, 24);
			this.btnACB.TabIndex = 8;
			this.btnACB.Tag = "ACB";
			this.btnACB.Text = "Browse";
			this.btnACB.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnACB.UseVisualStyleBackColor = true;
			this.btnACB.Click += new System.EventHandler(this.btnGame_Click);
			// 
			// chkAC3
			// 
			this.chkAC3.AutoSize = true;
			this.chkAC3.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkAC3.Location = new System.Drawing.Point(4, 217);
			this.chkAC3.Margin = new System.Windows.Forms.Padding(2, 3, 2, 0);
			this.chkAC3.Name = "chkAC3";
			this.chkAC3.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.chkAC3.Size = new System.Drawing.Size(133, 18);
			this.chkAC3.TabIndex = 12;
			this.chkAC3.Tag = "AC3";
			this.chkAC3.Text = "Assassin\'s Creed III";
			this.chkAC3.UseVisualStyleBackColor = true;
			this.chkAC3.CheckedChanged += new System.EventHandler(this.chkGame_CheckedChanged);
			// 
			// tbxACB
			// 
			this.tbxACB.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbxACB.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbxACB.Location = new System.Drawing.Point(4, 140);
			this.tbxACB.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.tbxACB.Name = "tbxACB";
			this.tbxACB.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.tbxACB.Size = new System.Drawing.Size(250, 22);
			this.tbxACB.TabIndex = 7;
			this.tbxACB.Tag = "ACB";
			this.tbxACB.WordWrap = false;
			this.tbxACB.TextChanged += new System.EventHandler(this.arxPrefs_Changed);
			// 
			// btnACL
			// 
			this.btnACL.AutoSize = true;
			this.btnACL.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.btnACL.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnACL.Location = new System.Drawing.Point(573, 40);
			this.btnACL.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.btnACL.Name = "btnACL";
			this.btnACL.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.btnACL.Size = new System.Drawing.Size(57, 24);
			this.btnACL.TabIndex = 17;
			this.btnACL.Tag = "ACL";
			this.btnACL.Text = "Browse";
			this.btnACL.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnACL.UseVisualStyleBackColor = true;
			this.btnACL.Click += new System.EventHandler(this.btnGame_Click);
			// 
			// btnACU
			// 
			this.btnACU.AutoSize = true;
			this.btnACU.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.btnACU.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnACU.Location = new System.Drawing.Point(573, 138);
			this.btnACU.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.btnACU.Name = "btnACU";
			this.btnACU.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.btnACU.Size = new System.Drawing.Size(57, 24);
			this.btnACU.TabIndex = 23;
			this.btnACU.Tag = "ACU";
			this.btnACU.Text = "Browse";
			this.btnACU.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnACU.UseVisualStyleBackColor = true;
			this.btnACU.Click += new System.EventHandler(this.btnGame_Click);
			// 
			// tbxAC1
			// 
			this.tbxAC1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbxAC1.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbxAC1.Location = new System.Drawing.Point(4, 42);
			this.tbxAC1.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.tbxAC1.Name = "tbxAC1";
			this.tbxAC1.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.tbxAC1.Size = new System.Drawing.Size(250, 22);
			this.tbxAC1.TabIndex = 1;
			this.tbxAC1.Tag = "AC1";
			this.tbxAC1.WordWrap = false;
			this.tbxAC1.TextChanged += new System.EventHandler(this.arxPrefs_Changed);
			// 
			// chkPOP
			// 
			this.chkPOP.AutoSize = true;
			this.chkPOP.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkPOP.Location = new System.Drawing.Point(634, 70);
			this.chkPOP.Margin = new System.Windows.Forms.Padding(2, 3, 2, 0);
			this.chkPOP.Name = "chkPOP";
			this.chkPOP.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.chkPOP.Size = new System.Drawing.Size(110, 18);
			this.chkPOP.TabIndex = 24;
			this.chkPOP.Tag = "POP";
			this.chkPOP.Text = "Prince of Persia";
			this.chkPOP.UseVisualStyleBackColor = true;
			this.chkPOP.CheckedChanged += new System.EventHandler(this.chkGame_CheckedChanged);
			// 
			// btnAC3
			// 
			this.btnAC3.AutoSize = true;
			this.btnAC3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.btnAC3.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnAC3.Location = new System.Drawing.Point(258, 236);
			this.btnAC3.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.btnAC3.Name = "btnAC3";
			this.btnAC3.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.btnAC3.Size = new System.Drawing.Size(57, 24);
			this.btnAC3.TabIndex = 14;
			this.btnAC3.Tag = "AC3";
			this.btnAC3.Text = "Browse";
			this.btnAC3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnAC3.UseVisualStyleBackColor = true;
			this.btnAC3.Click += new System.EventHandler(this.btnGame_Click);
			// 
			// tbxACS
			// 
			this.tbxACS.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbxACS.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbxACS.Location = new System.Drawing.Point(319, 189);
			this.tbxACS.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.tbxACS.Name = "tbxACS";
			this.tbxACS.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.tbxACS.Size = new System.Drawing.Size(250, 22);
			this.tbxACS.TabIndex = 40;
			this.tbxACS.Tag = "ACS";
			this.tbxACS.TextChanged += new System.EventHandler(this.arxPrefs_Changed);
			// 
			// chkACR
			// 
			this.chkACR.AutoSize = true;
			this.chkACR.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkACR.Location = new System.Drawing.Point(4, 168);
			this.chkACR.Margin = new System.Windows.Forms.Padding(2, 3, 2, 0);
			this.chkACR.Name = "chkACR";
			this.chkACR.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.chkACR.Size = new System.Drawing.Size(109, 18);
			this.chkACR.TabIndex = 9;
			this.chkACR.Tag = "ACR";
			this.chkACR.Text = "AC: Revelations";
			this.chkACR.UseVisualStyleBackColor = true;
			this.chkACR.CheckedChanged += new System.EventHandler(this.chkGame_CheckedChanged);
			// 
			// btnPOP
			// 
			this.btnPOP.AutoSize = true;
			this.btnPOP.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.btnPOP.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnPOP.Location = new System.Drawing.Point(888, 89);
			this.btnPOP.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.btnPOP.Name = "btnPOP";
			this.btnPOP.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.btnPOP.Size = new System.Drawing.Size(57, 24);
			this.btnPOP.TabIndex = 26;
			this.btnPOP.Tag = "POP";
			this.btnPOP.Text = "Browse";
			this.btnPOP.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnPOP.UseVisualStyleBackColor = true;
			this.btnPOP.Click += new System.EventHandler(this.btnGame_Click);
			// 
			// tbxRSS
			// 
			this.tbxRSS.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbxRSS.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbxRSS.Location = new System.Drawing.Point(634, 189);
			this.tbxRSS.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.tbxRSS.Name = "tbxRSS";
			this.tbxRSS.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.tbxRSS.Size = new System.Drawing.Size(250, 22);
			this.tbxRSS.TabIndex = 43;
			this.tbxRSS.Tag = "RSS";
			this.tbxRSS.TextChanged += new System.EventHandler(this.arxPrefs_Changed);
			// 
			// tbxACR
			// 
			this.tbxACR.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbxACR.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbxACR.Location = new System.Drawing.Point(4, 189);
			this.tbxACR.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.tbxACR.Name = "tbxACR";
			this.tbxACR.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.tbxACR.Size = new System.Drawing.Size(250, 22);
			this.tbxACR.TabIndex = 10;
			this.tbxACR.Tag = "ACR";
			this.tbxACR.WordWrap = false;
			this.tbxACR.TextChanged += new System.EventHandler(this.arxPrefs_Changed);
			// 
			// btnACT
			// 
			this.btnACT.AutoSize = true;
			this.btnACT.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.btnACT.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnACT.Location = new System.Drawing.Point(573, 89);
			this.btnACT.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.btnACT.Name = "btnACT";
			this.btnACT.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.btnACT.Size = new System.Drawing.Size(57, 24);
			this.btnACT.TabIndex = 35;
			this.btnACT.Tag = "ACT";
			this.btnACT.Text = "Browse";
			this.btnACT.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnACT.UseVisualStyleBackColor = true;
			this.btnACT.Click += new System.EventHandler(this.btnGame_Click);
			// 
			// btnAC2
			// 
			this.btnAC2.AutoSize = true;
			this.btnAC2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.btnAC2.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnAC2.Location = new System.Drawing.Point(258, 89);
			this.btnAC2.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.btnAC2.Name = "btnAC2";
			this.btnAC2.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.btnAC2.Size = new System.Drawing.Size(57, 24);
			this.btnAC2.TabIndex = 5;
			this.btnAC2.Tag = "AC2";
			this.btnAC2.Text = "Browse";
			this.btnAC2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnAC2.UseVisualStyleBackColor = true;
			this.btnAC2.Click += new System.EventHandler(this.btnGame_Click);
			// 
			// chkACL
			// 
			this.chkACL.AutoSize = true;
			this.chkACL.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkACL.Location = new System.Drawing.Point(319, 21);
			this.chkACL.Margin = new System.Windows.Forms.Padding(2, 3, 2, 0);
			this.chkACL.Name = "chkACL";
			this.chkACL.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.chkACL.Size = new System.Drawing.Size(176, 18);
			this.chkACL.TabIndex = 15;
			this.chkACL.Tag = "ACL";
			this.chkACL.Text = "Assassin\'s Creed:Liberation";
			this.chkACL.UseVisualStyleBackColor = true;
			this.chkACL.CheckedChanged += new System.EventHandler(this.chkGame_CheckedChanged);
			// 
			// tbxACU
			// 
			this.tbxACU.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbxACU.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbxACU.Location = new System.Drawing.Point(319, 140);
			this.tbxACU.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.tbxACU.Name = "tbxACU";
			this.tbxACU.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.tbxACU.Size = new System.Drawing.Size(250, 22);
			this.tbxACU.TabIndex = 22;
			this.tbxACU.Tag = "ACU";
			this.tbxACU.TextChanged += new System.EventHandler(this.arxPrefs_Changed);
			// 
			// tbxAC4
			// 
			this.tbxAC4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbxAC4.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbxAC4.Location = new System.Drawing.Point(4, 287);
			this.tbxAC4.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.tbxAC4.Name = "tbxAC4";
			this.tbxAC4.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.tbxAC4.Size = new System.Drawing.Size(250, 22);
			this.tbxAC4.TabIndex = 19;
			this.tbxAC4.Tag = "AC4";
			this.tbxAC4.TextChanged += new System.EventHandler(this.arxPrefs_Changed);
			// 
			// chkACU
			// 
			this.chkACU.AutoSize = true;
			this.chkACU.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkACU.Location = new System.Drawing.Point(319, 119);
			this.chkACU.Margin = new System.Windows.Forms.Padding(2, 3, 2, 0);
			this.chkACU.Name = "chkACU";
			this.chkACU.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.chkACU.Size = new System.Drawing.Size(149, 18);
			this.chkACU.TabIndex = 21;
			this.chkACU.Tag = "ACU";
			this.chkACU.Text = "Assassin\'s Creed Unity";
			this.chkACU.UseVisualStyleBackColor = true;
			this.chkACU.CheckedChanged += new System.EventHandler(this.chkGame_CheckedChanged);
			// 
			// btnAC1
			// 
			this.btnAC1.AutoSize = true;
			this.btnAC1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.btnAC1.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnAC1.Location = new System.Drawing.Point(258, 40);
			this.btnAC1.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.btnAC1.Name = "btnAC1";
			this.btnAC1.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.btnAC1.Size = new System.Drawing.Size(57, 24);
			this.btnAC1.TabIndex = 2;
			this.btnAC1.Tag = "AC1";
			this.btnAC1.Text = "Browse";
			this.btnAC1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnAC1.UseVisualStyleBackColor = true;
			this.btnAC1.Click += new System.EventHandler(this.btnGame_Click);
			// 
			// btnACS
			// 
			this.btnACS.AutoSize = true;
			this.btnACS.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.btnACS.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnACS.Location = new System.Drawing.Point(573, 187);
			this.btnACS.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.btnACS.Name = "btnACS";
			this.btnACS.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.btnACS.Size = new System.Drawing.Size(57, 24);
			this.btnACS.TabIndex = 41;
			this.btnACS.Tag = "ACS";
			this.btnACS.Text = "Browse";
			this.btnACS.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnACS.UseVisualStyleBackColor = true;
			this.btnACS.Click += new System.EventHandler(this.btnGame_Click);
			// 
			// tbxAC3
			// 
			this.tbxAC3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbxAC3.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbxAC3.Location = new System.Drawing.Point(4, 238);
			this.tbxAC3.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.tbxAC3.Name = "tbxAC3";
			this.tbxAC3.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.tbxAC3.Size = new System.Drawing.Size(250, 22);
			this.tbxAC3.TabIndex = 13;
			this.tbxAC3.Tag = "AC3";
			this.tbxAC3.TextChanged += new System.EventHandler(this.arxPrefs_Changed);
			// 
			// chkTFS
			// 
			this.chkTFS.AutoSize = true;
			this.chkTFS.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkTFS.Location = new System.Drawing.Point(634, 119);
			this.chkTFS.Margin = new System.Windows.Forms.Padding(2, 3, 2, 0);
			this.chkTFS.Name = "chkTFS";
			this.chkTFS.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.chkTFS.Size = new System.Drawing.Size(162, 18);
			this.chkTFS.TabIndex = 27;
			this.chkTFS.Tag = "TFS";
			this.chkTFS.Text = "PoP: The Forgotten Sands";
			this.chkTFS.UseVisualStyleBackColor = true;
			this.chkTFS.CheckedChanged += new System.EventHandler(this.chkGame_CheckedChanged);
			// 
			// chkACB
			// 
			this.chkACB.AutoSize = true;
			this.chkACB.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkACB.Location = new System.Drawing.Point(4, 119);
			this.chkACB.Margin = new System.Windows.Forms.Padding(2, 3, 2, 0);
			this.chkACB.Name = "chkACB";
			this.chkACB.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.chkACB.Size = new System.Drawing.Size(113, 18);
			this.chkACB.TabIndex = 6;
			this.chkACB.Tag = "ACB";
			this.chkACB.Text = "AC: Brotherhood";
			this.chkACB.UseVisualStyleBackColor = true;
			this.chkACB.CheckedChanged += new System.EventHandler(this.chkGame_CheckedChanged);
			// 
			// chkAC2
			// 
			this.chkAC2.AutoSize = true;
			this.chkAC2.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkAC2.Location = new System.Drawing.Point(4, 70);
			this.chkAC2.Margin = new System.Windows.Forms.Padding(2, 3, 2, 0);
			this.chkAC2.Name = "chkAC2";
			this.chkAC2.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.chkAC2.Size = new System.Drawing.Size(129, 18);
			this.chkAC2.TabIndex = 3;
			this.chkAC2.Tag = "AC2";
			this.chkAC2.Text = "Assassin\'s Creed II";
			this.chkAC2.UseVisualStyleBackColor = true;
			this.chkAC2.CheckedChanged += new System.EventHandler(this.chkGame_CheckedChanged);
			// 
			// chkACS
			// 
			this.chkACS.AutoSize = true;
			this.chkACS.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkACS.Location = new System.Drawing.Point(319, 168);
			this.chkACS.Margin = new System.Windows.Forms.Padding(2, 3, 2, 0);
			this.chkACS.Name = "chkACS";
			this.chkACS.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.chkACS.Size = new System.Drawing.Size(173, 18);
			this.chkACS.TabIndex = 39;
			this.chkACS.Tag = "ACS";
			this.chkACS.Text = "Assassin\'s Creed Syndicate";
			this.chkACS.UseVisualStyleBackColor = true;
			this.chkACS.CheckedChanged += new System.EventHandler(this.chkGame_CheckedChanged);
			// 
			// btnACR
			// 
			this.btnACR.AutoSize = true;
			this.btnACR.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.btnACR.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnACR.Location = new System.Drawing.Point(258, 187);
			this.btnACR.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.btnACR.Name = "btnACR";
			this.btnACR.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.btnACR.Size = new System.Drawing.Size(57, 24);
			this.btnACR.TabIndex = 11;
			this.btnACR.Tag = "ACR";
			this.btnACR.Text = "Browse";
			this.btnACR.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnACR.UseVisualStyleBackColor = true;
			this.btnACR.Click += new System.EventHandler(this.btnGame_Click);
			// 
			// chkACT
			// 
			this.chkACT.AutoSize = true;
			this.chkACT.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkACT.Location = new System.Drawing.Point(319, 70);
			this.chkACT.Margin = new System.Windows.Forms.Padding(2, 3, 2, 0);
			this.chkACT.Name = "chkACT";
			this.chkACT.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.chkACT.Size = new System.Drawing.Size(155, 18);
			this.chkACT.TabIndex = 33;
			this.chkACT.Tag = "ACT";
			this.chkACT.Text = "Assassin\'s Creed Rogue";
			this.chkACT.UseVisualStyleBackColor = true;
			this.chkACT.CheckedChanged += new System.EventHandler(this.chkGame_CheckedChanged);
			// 
			// tbxAC2
			// 
			this.tbxAC2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.tbxAC2.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.tbxAC2.Location = new System.Drawing.Point(4, 91);
			this.tbxAC2.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.tbxAC2.Name = "tbxAC2";
			this.tbxAC2.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.tbxAC2.Size = new System.Drawing.Size(250, 22);
			this.tbxAC2.TabIndex = 4;
			this.tbxAC2.Tag = "AC2";
			this.tbxAC2.WordWrap = false;
			this.tbxAC2.TextChanged += new System.EventHandler(this.arxPrefs_Changed);
			// 
			// chkAC4
			// 
			this.chkAC4.AutoSize = true;
			this.chkAC4.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.chkAC4.Location = new System.Drawing.Point(4, 266);
			this.chkAC4.Margin = new System.Windows.Forms.Padding(2, 3, 2, 0);
			this.chkAC4.Name = "chkAC4";
			this.chkAC4.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.chkAC4.Size = new System.Drawing.Size(190, 18);
			this.chkAC4.TabIndex = 18;
			this.chkAC4.Tag = "AC4";
			this.chkAC4.Text = "Assassin\'s Creed IV:Black Flag";
			this.chkAC4.UseVisualStyleBackColor = true;
			this.chkAC4.CheckedChanged += new System.EventHandler(this.chkGame_CheckedChanged);
			// 
			// btnAC4
			// 
			this.btnAC4.AutoSize = true;
			this.btnAC4.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.btnAC4.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnAC4.Location = new System.Drawing.Point(258, 285);
			this.btnAC4.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.btnAC4.Name = "btnAC4";
			this.btnAC4.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.btnAC4.Size = new System.Drawing.Size(57, 24);
			this.btnAC4.TabIndex = 20;
			this.btnAC4.Tag = "AC4";
			this.btnAC4.Text = "Browse";
			this.btnAC4.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnAC4.UseVisualStyleBackColor = true;
			this.btnAC4.Click += new System.EventHandler(this.btnGame_Click);
			// 
			// clrColorDialog
			// 
			this.clrColorDialog.Color = System.Drawing.Color.CornflowerBlue;
			// 
			// btnSave
			// 
			this.btnSave.AutoSize = true;
			this.btnSave.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.btnSave.Enabled = false;
			this.btnSave.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.btnSave.Location = new System.Drawing.Point(448, 515);
			this.btnSave.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(91, 24);
			this.btnSave.TabIndex = 8;
			this.btnSave.Text = "Save Changes";
			this.btnSave.UseVisualStyleBackColor = true;
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			// 
			// fbdBrowser
			// 
			this.fbdBrowser.ShowNewFolderButton = false;
			// 
			// gbxStartup
			// 
			this.gbxStartup.Controls.Add(this.label3);
			this.gbxStartup.Controls.Add(this.chkPreLoad);
			this.gbxStartup.Location = new System.Drawing.Point(11, 12);
			this.gbxStartup.Name = "gbxStartup";
			this.gbxStartup.Size = new System.Drawing.Size(320, 85);
			this.gbxStartup.TabIndex = 9;
			this.gbxStartup.TabStop = false;
			this.gbxStartup.Text = "Startup Options";
			// 
			// label3
			// 
			this.label3.BackColor = System.Drawing.Color.Yellow;
			this.label3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.label3.Font = new System.Drawing.Font("Calibri", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label3.Location = new System.Drawing.Point(6, 42);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(308, 34);
			this.label3.TabIndex = 2;
			this.label3.Text = "This could be time-consuming and cause a serious delay in the program starting.  " +
    "Especially if you are loading multiple games.";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// chkPreLoad
			// 
			this.chkPreLoad.AutoSize = true;
			this.chkPreLoad.Enabled = false;
			this.chkPreLoad.Location = new System.Drawing.Point(6, 21);
			this.chkPreLoad.Name = "chkPreLoad";
			this.chkPreLoad.Size = new System.Drawing.Size(218, 18);
			this.chkPreLoad.TabIndex = 1;
			this.chkPreLoad.Text = "Pre-Load Datafile names on startup";
			this.chkPreLoad.UseVisualStyleBackColor = true;
			this.chkPreLoad.CheckedChanged += new System.EventHandler(this.arxPrefs_Changed);
			// 
			// arxPrefs
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 14F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(971, 551);
			this.Controls.Add(this.gbxStartup);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.gbxGameLoc);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.gbxOptions);
			this.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.Name = "arxPrefs";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Preferences";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.arxPrefs_FormClosing);
			this.Load += new System.EventHandler(this.arxPrefs_Load);
			this.gbxOptions.ResumeLayout(false);
			this.gbxOptions.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.gbxPGMeter.ResumeLayout(false);
			this.gbxPGMeter.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.trbPGRefresh)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pbxClrImgVwr)).EndInit();
			this.gbxGameLoc.ResumeLayout(false);
			this.gbxGameLoc.PerformLayout();
			this.gbxStartup.ResumeLayout(false);
			this.gbxStartup.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

    }
    #endregion
  }
}
