namespace SelraLor
{
	using System;
	using System.Windows.Forms;
	using System.Text;
	
	public partial class ExportOptionsDialogue : System.Windows.Forms.Form
	{
	    private SolidWorks.Interop.sldworks.ModelDoc2 mod;
	    private SolidWorks.Interop.sldworks.ISldWorks swApp;
	    private SolidWorks.Interop.sldworks.UserUnit docUserLengthUnit;
		private SolidWorks.Interop.sldworks.UserUnit docUserAngleUnit;
		private ImageResolution imageResolution;
		private Button buttonCancel;
		private Button buttonOk;
	    private CheckBox checkboxDoNotTranslate;
		private TrackBar trackBarAngle;
		private TrackBar trackBarDeviation;
		private CheckBox checkBoxShowSTL;
		private RadioButton radioButtonCustom;
		private RadioButton radioButtonFine;
		private RadioButton radioButtonCoarse;
		private RadioButton radioButtonBinary;
		private RadioButton radioButtonAscii;
		private Label label1;
		private TextBox textBoxDeviation;
		private TextBox textBoxAngle;
		private Label label2;
		private ComboBox comboBoxUnits;
		private Label label3;
		private GroupBox groupBoxAngle;
		private GroupBox groupBoxDeviation;
		private GroupBox groupBoxResolution;
		private GroupBox groupBoxOutputAs;
		private ErrorProvider textBoxDeviationErrorProvider;
		private ErrorProvider textBoxAngleErrorProvider;
		private Button buttonReset;
		
		public bool firstTime = true;
		private double minLength = 0;
		private double maxLength = 0;
		private double lengthFactor = 0;
		
		private double minDegree = 0;
		private double maxDegree = 0;
        
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        
        public ExportOptionsDialogue(SolidWorks.Interop.sldworks.ISldWorks swApp)
        {
            InitializeComponent();
            this.swApp = swApp;
            
            // localize the text
			checkboxDoNotTranslate.Text = Lang.LangResourceManager.Instance.GetString("DoNotTranslate");
			buttonOk.Text = Lang.LangResourceManager.Instance.GetString("Ok");
			buttonCancel.Text = Lang.LangResourceManager.Instance.GetString("Cancel");
			checkBoxShowSTL.Text = Lang.LangResourceManager.Instance.GetString("ShowSTL");
			radioButtonCustom.Text = Lang.LangResourceManager.Instance.GetString("Custom");
			radioButtonFine.Text = Lang.LangResourceManager.Instance.GetString("Fine");
			radioButtonCoarse.Text = Lang.LangResourceManager.Instance.GetString("Coarse");
			radioButtonBinary.Text = Lang.LangResourceManager.Instance.GetString("Binary");
			radioButtonAscii.Text = Lang.LangResourceManager.Instance.GetString("ASCII");
			this.label1.Text = Lang.LangResourceManager.Instance.GetString("Tolerance") + ":";
			this.label2.Text = Lang.LangResourceManager.Instance.GetString("Tolerance") + ":";
			this.label3.Text = Lang.LangResourceManager.Instance.GetString("Unit") + ":";
			groupBoxAngle.Text = Lang.LangResourceManager.Instance.GetString("Angle");
			groupBoxDeviation.Text = Lang.LangResourceManager.Instance.GetString("Deviation");
			groupBoxResolution.Text = Lang.LangResourceManager.Instance.GetString("Resolution");
			groupBoxOutputAs.Text = Lang.LangResourceManager.Instance.GetString("OutputAs");
			this.Text = Lang.LangResourceManager.Instance.GetString("ExportOptions");
			
			this.comboBoxUnits.Items.AddRange(new object[] {Lang.LangResourceManager.Instance.GetString("Millimeters"), 
			            										Lang.LangResourceManager.Instance.GetString("Centimeters"), 
			            										Lang.LangResourceManager.Instance.GetString("Meters"), 
			            										Lang.LangResourceManager.Instance.GetString("Inches"), 
			            										Lang.LangResourceManager.Instance.GetString("Feet")});
			
			buttonReset.Text = Lang.LangResourceManager.Instance.GetString("Reset");        
            
            init();
        }
        
	    private void init()
	    {
	        checkboxDoNotTranslate.Checked = swApp.GetUserPreferenceToggle((int)SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swSTLDontTranslateToPositive);
			checkBoxShowSTL.Checked = swApp.GetUserPreferenceToggle((int)SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swSTLShowInfoOnSave);
			
			int resolution = swApp.GetUserPreferenceIntegerValue((int)SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swSTLQuality);
			
			switch( resolution )
			{
				case (int)SolidWorks.Interop.swconst.swSTLQuality_e.swSTLQuality_Coarse:
					radioButtonCoarse.Checked = true;
			        groupBoxAngle.Enabled = false;
			        groupBoxDeviation.Enabled = false;
					break;
				case (int)SolidWorks.Interop.swconst.swSTLQuality_e.swSTLQuality_Fine:
					radioButtonFine.Checked = true;
			        groupBoxAngle.Enabled = false;
			        groupBoxDeviation.Enabled = false;
					break;
				case (int)SolidWorks.Interop.swconst.swSTLQuality_e.swSTLQuality_Custom:
					radioButtonCustom.Checked = true;
					break;
			}
			
			radioButtonCustom.CheckedChanged += new System.EventHandler(this.radioButtonCustom_CheckedChanged);
			radioButtonFine.CheckedChanged += new System.EventHandler(this.radioButtonFine_CheckedChanged);
			radioButtonCoarse.CheckedChanged += new System.EventHandler(this.radioButtonCoarse_CheckedChanged);
			
			int lengthUnit = swApp.GetUserPreferenceIntegerValue((int)SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swExportStlUnits);
			
			switch( lengthUnit )
			{
			    case (int)SolidWorks.Interop.swconst.swLengthUnit_e.swMM:
			        comboBoxUnits.Text = Lang.LangResourceManager.Instance.GetString("Millimeters");
			        break;
			    case (int)SolidWorks.Interop.swconst.swLengthUnit_e.swCM:
			        comboBoxUnits.Text = Lang.LangResourceManager.Instance.GetString("Centimeters");
			        break;
			    case (int)SolidWorks.Interop.swconst.swLengthUnit_e.swMETER:
			        comboBoxUnits.Text = Lang.LangResourceManager.Instance.GetString("Meters");
			        break;
			    case (int)SolidWorks.Interop.swconst.swLengthUnit_e.swINCHES:
			        comboBoxUnits.Text = Lang.LangResourceManager.Instance.GetString("Inches");
			        break;
			    case (int)SolidWorks.Interop.swconst.swLengthUnit_e.swFEET:
			        comboBoxUnits.Text = Lang.LangResourceManager.Instance.GetString("Feet");
			        break;
			    default:
			        break;
			}
			
			// get the active document and its default units
			mod = (SolidWorks.Interop.sldworks.ModelDoc2)swApp.ActiveDoc;
			
			docUserLengthUnit = mod.GetUserUnit((int)SolidWorks.Interop.swconst.swUserUnitsType_e.swLengthUnit);
			docUserAngleUnit = mod.GetUserUnit((int)SolidWorks.Interop.swconst.swUserUnitsType_e.swAngleUnit);
			
			SolidWorks.Interop.sldworks.ModelDocExtension modExt = mod.Extension;
			
			// SW would normally have done this already, but we need the underlying values to stay the same
			// as we negotiate between the various units - bah
			modExt.SetUserPreferenceInteger((int)SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swUnitsLinear, 0, (int)SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingNoOptionSpecified);
			modExt.SetUserPreferenceInteger((int)SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swUnitsAngular, 0, (int)SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingNoOptionSpecified);
			
			double deviation = swApp.GetUserPreferenceDoubleValue((int)SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swSTLDeviation);
			
			// set the units and display the value in the correct units for the controls
            textBoxDeviation.Text = docUserLengthUnit.ConvertToUserUnit( deviation, true, true );

			int tessQual = mod.GetTessellationQuality();
		
			int outerCircleResolution = 6 + (int)System.Math.Round(tessQual * 1.6, MidpointRounding.AwayFromZero);
			// deviation * outerCircleResolution = lengthFactor
			this.lengthFactor = deviation * outerCircleResolution;
			
			// calculate the corresponding SW constants to the min and max of the sliders range
			minLength = lengthFactor / 166;
			maxLength = lengthFactor / 6;

			trackBarDeviation.Maximum = 20; // this represents the range of the slider
			trackBarDeviation.Minimum = 0;
			this.trackBarDeviation.Value = (outerCircleResolution - 6) / 8; // range needed to match SW dialogue
			this.trackBarDeviation.ValueChanged += new System.EventHandler(this.trackBarDeviation_ValueChanged);
			this.textBoxDeviation.TextChanged += new System.EventHandler(this.textBoxDeviation_TextChanged);
			this.textBoxDeviation.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxDeviation_Validating);
			this.textBoxDeviation.Validated += new System.EventHandler(this.textBoxDeviation_Validated);

			// set the units and display the value in the correct units for the controls 
			double angle = swApp.GetUserPreferenceDoubleValue((int)SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swSTLAngleTolerance);
            textBoxAngle.Text = docUserAngleUnit.ConvertToUserUnit( angle, true, true );

			minDegree = 0.00872664625997164788461845384244;
			maxDegree = 0.5235987755982988730771072305465;
    
			trackBarAngle.Maximum = 30; // this represents the range of the slider
			trackBarAngle.Minimum = 0;
			this.trackBarAngle.Value = (int)System.Math.Round(30 * ((maxDegree - angle) / (maxDegree - minDegree)), MidpointRounding.AwayFromZero);
			this.trackBarAngle.ValueChanged += new System.EventHandler(this.trackBarAngle_ValueChanged);
			this.textBoxAngle.TextChanged += new System.EventHandler(this.textBoxAngle_TextChanged);
			this.textBoxAngle.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxAngle_Validating);
			this.textBoxAngle.Validated += new System.EventHandler(this.textBoxAngle_Validated);
			
			radioButtonBinary.Checked = swApp.GetUserPreferenceToggle((int)SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swSTLBinaryFormat);
			radioButtonAscii.Checked = !swApp.GetUserPreferenceToggle((int)SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swSTLBinaryFormat);
	    }
	    
	    private void radioButtonCoarse_CheckedChanged(object sender, System.EventArgs e)
	    {
	        if( radioButtonCoarse.Checked )
	        {
		        trackBarDeviation.Value = 0;
				trackBarAngle.Value = 0;
	        
	            groupBoxAngle.Enabled = false;
	            groupBoxDeviation.Enabled = false;
	        }
	    }
	    
	    private void radioButtonFine_CheckedChanged(object sender, System.EventArgs e)
	    {
	        if( radioButtonFine.Checked )
	        {
				// get the current (Custom) values of the deviation and angle from core SW, which are not persisted in the registry
				double deviation = swApp.GetUserPreferenceDoubleValue((int)SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swSTLDeviation);
				textBoxDeviation.Text = docUserLengthUnit.ConvertToUserUnit( deviation, true, true );
				
				double deviationAngle = 0.17453292519943295;
				textBoxAngle.Text = docUserAngleUnit.ConvertToUserUnit( deviationAngle, true, true );	        
	            
	            groupBoxAngle.Enabled = false;
	            groupBoxDeviation.Enabled = false;
	        }
	    }
	    
	    private void radioButtonCustom_CheckedChanged(object sender, System.EventArgs e)
	    {
	        if( radioButtonCustom.Checked )
	        {
	            groupBoxAngle.Enabled = true;
	            groupBoxDeviation.Enabled = true;
	        }
	    
	    }
	    	    
		private void textBoxDeviation_Validated(object sender, System.EventArgs e) 
		{ 
			textBoxDeviationErrorProvider.SetError(this.textBoxDeviation, "");
		}	
	
		private void textBoxDeviation_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			bool valid = false;
			
			string str = textBoxDeviation.Text;
            double val = 0;

            bool success = docUserLengthUnit.ConvertToSystemValue(str, ref val);

			if( success )
            {
                if (val >= minLength && val <= maxLength)
                {
                    // we have a valid deviation
                    valid = true;
                }
            }
			
            if( valid == false )
            {
                e.Cancel = true;
                textBoxDeviation.Select(0, textBoxDeviation.Text.Length);
                
                // set the error in the error provider
                // we need to put the system values back into user units for the error messages since they wouldn't be able to make sense of them
                double min = docUserLengthUnit.GetConversionFactor() * minLength;
                double max = docUserLengthUnit.GetConversionFactor() * maxLength;
                
                this.textBoxDeviationErrorProvider.SetError(this.textBoxDeviation, "Please enter a number greater than or equal to " + min.ToString() + " and less than or equal to " + max.ToString());
            }
		}
	
		private void textBoxDeviation_TextChanged(object sender, System.EventArgs e)
		{
			double val = 0;
			
			string str = textBoxDeviation.Text;
            
            bool success = docUserLengthUnit.ConvertToSystemValue(str, ref val);
			
			if( success )
			{
				if( val >= minLength && val <= maxLength )
				{ // do this to avoid any infinite loop event stuff
					trackBarDeviation.ValueChanged -= new System.EventHandler(this.trackBarDeviation_ValueChanged);
					int outerCircleResolution = (int)System.Math.Round(lengthFactor / val, MidpointRounding.AwayFromZero);
					trackBarDeviation.Value = (outerCircleResolution - 6) / 8;
					trackBarDeviation.ValueChanged += new System.EventHandler(this.trackBarDeviation_ValueChanged);
				}
			}
		}
	
		private void trackBarDeviation_ValueChanged(object sender, System.EventArgs e)
		{ // the values in these controls are always expressed in terms of the default units - NEVER the user units because there is no 
		    // need to convert back and forth and convert from default units to user units and back and forth
			textBoxDeviation.TextChanged -= new System.EventHandler(this.textBoxDeviation_TextChanged);
			
            double outerCircleResolution = trackBarDeviation.Value * 8 + 6;
			double val = lengthFactor / outerCircleResolution;
			
   			textBoxDeviation.Text = docUserLengthUnit.ConvertToUserUnit( val, true, true );
			textBoxDeviation.TextChanged += new System.EventHandler(this.textBoxDeviation_TextChanged);
			textBoxDeviationErrorProvider.Clear();
			imageResolution.outerCircleResolution = trackBarDeviation.Value;
		}
		
		private void textBoxAngle_Validated(object sender, System.EventArgs e) 
		{ 
			textBoxAngleErrorProvider.SetError(this.textBoxAngle, "");
		}
		
		private void textBoxAngle_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			double val = 0;
			
			bool valid = false;
			
			string str = textBoxAngle.Text;
			
			bool success = docUserAngleUnit.ConvertToSystemValue(str, ref val);
			
			if( success )
            {
                if (val >= minDegree && val <= maxDegree)
                {
                    // we have a valid angle
                    valid = true;
                }
            }
			
            if( valid == false )
            {
                e.Cancel = true;
                textBoxAngle.Select(0, textBoxAngle.Text.Length);
                
                // display the min and max in user units since the message is for them
                string min = docUserAngleUnit.ConvertToUserUnit(minDegree,true,true);
                string max = docUserAngleUnit.ConvertToUserUnit(maxDegree,true,true);
                
                this.textBoxAngleErrorProvider.SetError(this.textBoxAngle, "Please enter a number greater than or equal to " + min + " and less than or equal to " + max);
            }
		}
	
		private void textBoxAngle_TextChanged(object sender, System.EventArgs e)
		{
			double val = 0;
			
			string str = textBoxAngle.Text;
            
            bool success = docUserAngleUnit.ConvertToSystemValue(str, ref val);
			
			if( success )
			{
				if( val >= minDegree && val <= maxDegree )
				{ // do this to avoid any infinite loop event stuff
					trackBarAngle.ValueChanged -= new System.EventHandler(this.trackBarAngle_ValueChanged);
					trackBarAngle.Value = (int)System.Math.Round(30 * ((maxDegree - val) / (maxDegree - minDegree)), MidpointRounding.AwayFromZero);
					trackBarAngle.ValueChanged += new System.EventHandler(this.trackBarAngle_ValueChanged);
				}
			}
		}
	
		private void trackBarAngle_ValueChanged(object sender, System.EventArgs e)
		{
			textBoxAngle.TextChanged -= new System.EventHandler(this.textBoxAngle_TextChanged);
			double val = minDegree + (30 - trackBarAngle.Value) * (maxDegree - minDegree) / 30;
            
			textBoxAngle.Text = docUserAngleUnit.ConvertToUserUnit( val, true, true );
			textBoxAngle.TextChanged += new System.EventHandler(this.textBoxAngle_TextChanged);
			textBoxAngleErrorProvider.Clear();
			imageResolution.innerCircleResolution = trackBarAngle.Value;
		}
		
		private void buttonOk_Click(object sender, System.EventArgs e)
		{ // save the current preferences
		    
		    swApp.SetUserPreferenceToggle((int)SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swSTLDontTranslateToPositive,checkboxDoNotTranslate.Checked);
			swApp.SetUserPreferenceToggle((int)SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swSTLShowInfoOnSave,checkBoxShowSTL.Checked);
			
			swApp.SetUserPreferenceToggle((int)SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swSTLBinaryFormat,radioButtonBinary.Checked);
			
			// set the STLquality constant
			int STLQuality = 0;

			if( radioButtonCoarse.Checked )
		        STLQuality = (int)SolidWorks.Interop.swconst.swSTLQuality_e.swSTLQuality_Coarse;
			else if( radioButtonCustom.Checked )
				STLQuality = (int)SolidWorks.Interop.swconst.swSTLQuality_e.swSTLQuality_Custom;
			else
				STLQuality = (int)SolidWorks.Interop.swconst.swSTLQuality_e.swSTLQuality_Fine;
				
			swApp.SetUserPreferenceIntegerValue((int)SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swSTLQuality,STLQuality);
			
			int lengthUnit = 0;
			
			if( comboBoxUnits.Text == Lang.LangResourceManager.Instance.GetString("Millimeters") )
			    lengthUnit = 0;
			else if( comboBoxUnits.Text == Lang.LangResourceManager.Instance.GetString("Centimeters") )
			    lengthUnit = 1;
			else if( comboBoxUnits.Text == Lang.LangResourceManager.Instance.GetString("Meters") )
			    lengthUnit = 2;
			else if( comboBoxUnits.Text == Lang.LangResourceManager.Instance.GetString("Inches") )
			    lengthUnit = 3;
			else if( comboBoxUnits.Text == Lang.LangResourceManager.Instance.GetString("Feet") )
			    lengthUnit = 4;
			
			swApp.SetUserPreferenceIntegerValue((int)SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swExportStlUnits,lengthUnit);
			
	        double val = 0;
			
			// set the SW constants
			string str = textBoxDeviation.Text;
            bool success = docUserLengthUnit.ConvertToSystemValue(str, ref val);
			
			if( success )
			{ // round the double to the nearest whole number as that is what SW does
				int outerCircleResolution = (int)System.Math.Round(lengthFactor / val, MidpointRounding.AwayFromZero);
                
                // set the tessellation quality in terms of the slider, so the value stays constant across sessions
				SolidWorks.Interop.sldworks.ModelDoc2 activeDoc = (SolidWorks.Interop.sldworks.ModelDoc2)swApp.ActiveDoc;
				int sliderValue = (int)System.Math.Round((outerCircleResolution - 6) / 1.6, MidpointRounding.AwayFromZero);
				activeDoc.SetTessellationQuality(sliderValue);
				
                // save the current values to the dialogue in core SW - these are not persisted in the registry
				swApp.SetUserPreferenceDoubleValue((int)SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swSTLDeviation,val);
			}
			
			val = 0;
			
			str = textBoxAngle.Text;
			success = docUserAngleUnit.ConvertToSystemValue(str, ref val);
			
			if( success )
			{
				swApp.SetUserPreferenceDoubleValue((int)SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swSTLAngleTolerance,val);
			}
			
	        this.Close();
		}
		
		private void buttonCancel_Click(object sender, System.EventArgs e)
		{ // don't save anything, just close dialogue
		    this.Close();
		}	

		private void buttonReset_Click(object sender, System.EventArgs e)
		{ // reinitialize; init subscribes these again, and twice they would snap a typed value to the slider
			trackBarDeviation.ValueChanged -= new System.EventHandler(this.trackBarDeviation_ValueChanged);
			textBoxDeviation.TextChanged -= new System.EventHandler(this.textBoxDeviation_TextChanged);
			textBoxDeviation.Validating -= new System.ComponentModel.CancelEventHandler(this.textBoxDeviation_Validating);
			textBoxDeviation.Validated -= new System.EventHandler(this.textBoxDeviation_Validated);
			trackBarAngle.ValueChanged -= new System.EventHandler(this.trackBarAngle_ValueChanged);
			textBoxAngle.TextChanged -= new System.EventHandler(this.textBoxAngle_TextChanged);
			textBoxAngle.Validating -= new System.ComponentModel.CancelEventHandler(this.textBoxAngle_Validating);
			textBoxAngle.Validated -= new System.EventHandler(this.textBoxAngle_Validated);
		    init();
			// the radio buttons' handlers stay while init checks one (Custom enables the groups); drop the copy init added
			radioButtonCustom.CheckedChanged -= new System.EventHandler(this.radioButtonCustom_CheckedChanged);
			radioButtonFine.CheckedChanged -= new System.EventHandler(this.radioButtonFine_CheckedChanged);
			radioButtonCoarse.CheckedChanged -= new System.EventHandler(this.radioButtonCoarse_CheckedChanged);
		}
		
		/// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            this.components = new System.ComponentModel.Container();
            this.checkboxDoNotTranslate = new System.Windows.Forms.CheckBox();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.trackBarAngle = new System.Windows.Forms.TrackBar();
            this.trackBarDeviation = new System.Windows.Forms.TrackBar();
            this.checkBoxShowSTL = new System.Windows.Forms.CheckBox();
            this.radioButtonCustom = new System.Windows.Forms.RadioButton();
            this.radioButtonFine = new System.Windows.Forms.RadioButton();
            this.radioButtonCoarse = new System.Windows.Forms.RadioButton();
            this.radioButtonBinary = new System.Windows.Forms.RadioButton();
            this.radioButtonAscii = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxDeviation = new System.Windows.Forms.TextBox();
            this.textBoxAngle = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.comboBoxUnits = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBoxAngle = new System.Windows.Forms.GroupBox();
            this.groupBoxDeviation = new System.Windows.Forms.GroupBox();
            this.groupBoxResolution = new System.Windows.Forms.GroupBox();
            this.groupBoxOutputAs = new System.Windows.Forms.GroupBox();
            this.textBoxDeviationErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.textBoxAngleErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.buttonReset = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarAngle)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarDeviation)).BeginInit();
            this.groupBoxAngle.SuspendLayout();
            this.groupBoxDeviation.SuspendLayout();
            this.groupBoxResolution.SuspendLayout();
            this.groupBoxOutputAs.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxDeviationErrorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxAngleErrorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // checkboxDoNotTranslate
            // 
            this.checkboxDoNotTranslate.AutoSize = true;
            this.checkboxDoNotTranslate.Location = new System.Drawing.Point(45, 357);
            this.checkboxDoNotTranslate.Name = "checkboxDoNotTranslate";
            this.checkboxDoNotTranslate.Size = new System.Drawing.Size(15, 14);
            this.checkboxDoNotTranslate.TabIndex = 2;
            this.checkboxDoNotTranslate.UseVisualStyleBackColor = true;
            // 
            // buttonOk
            // 
            this.buttonOk.Location = new System.Drawing.Point(258, 402);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(75, 23);
            this.buttonOk.TabIndex = 3;
            this.buttonOk.UseVisualStyleBackColor = true;
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(362, 402);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // trackBarAngle
            // 
            this.trackBarAngle.Location = new System.Drawing.Point(11, 20);
            this.trackBarAngle.Name = "trackBarAngle";
            this.trackBarAngle.Size = new System.Drawing.Size(161, 45);
            this.trackBarAngle.TabIndex = 5;
            // 
            // trackBarDeviation
            // 
            this.trackBarDeviation.Location = new System.Drawing.Point(12, 19);
            this.trackBarDeviation.Name = "trackBarDeviation";
            this.trackBarDeviation.Size = new System.Drawing.Size(156, 45);
            this.trackBarDeviation.TabIndex = 6;
            // 
            // checkBoxShowSTL
            // 
            this.checkBoxShowSTL.AutoSize = true;
            this.checkBoxShowSTL.Location = new System.Drawing.Point(7, 157);
            this.checkBoxShowSTL.Name = "checkBoxShowSTL";
            this.checkBoxShowSTL.Size = new System.Drawing.Size(15, 14);
            this.checkBoxShowSTL.TabIndex = 8;
            this.checkBoxShowSTL.UseVisualStyleBackColor = true;
            // 
            // radioButtonCustom
            // 
            this.radioButtonCustom.AutoSize = true;
            this.radioButtonCustom.Checked = true;
            this.radioButtonCustom.Location = new System.Drawing.Point(7, 62);
            this.radioButtonCustom.Name = "radioButtonCustom";
            this.radioButtonCustom.Size = new System.Drawing.Size(14, 13);
            this.radioButtonCustom.TabIndex = 9;
            this.radioButtonCustom.TabStop = true;
            this.radioButtonCustom.UseVisualStyleBackColor = true;
            // 
            // radioButtonFine
            // 
            this.radioButtonFine.AutoSize = true;
            this.radioButtonFine.Location = new System.Drawing.Point(7, 39);
            this.radioButtonFine.Name = "radioButtonFine";
            this.radioButtonFine.Size = new System.Drawing.Size(14, 13);
            this.radioButtonFine.TabIndex = 10;
            this.radioButtonFine.TabStop = true;
            this.radioButtonFine.UseVisualStyleBackColor = true;
            // 
            // radioButtonCoarse
            // 
            this.radioButtonCoarse.AutoSize = true;
            this.radioButtonCoarse.Location = new System.Drawing.Point(7, 16);
            this.radioButtonCoarse.Name = "radioButtonCoarse";
            this.radioButtonCoarse.Size = new System.Drawing.Size(14, 13);
            this.radioButtonCoarse.TabIndex = 11;
            this.radioButtonCoarse.TabStop = true;
            this.radioButtonCoarse.UseVisualStyleBackColor = true;
            // 
            // radioButtonBinary
            // 
            this.radioButtonBinary.AutoSize = true;
            this.radioButtonBinary.Checked = true;
            this.radioButtonBinary.Location = new System.Drawing.Point(17, 24);
            this.radioButtonBinary.Name = "radioButtonBinary";
            this.radioButtonBinary.Size = new System.Drawing.Size(14, 13);
            this.radioButtonBinary.TabIndex = 12;
            this.radioButtonBinary.TabStop = true;
            this.radioButtonBinary.UseVisualStyleBackColor = true;
            // 
            // radioButtonAscii
            // 
            this.radioButtonAscii.AutoSize = true;
            this.radioButtonAscii.Location = new System.Drawing.Point(118, 24);
            this.radioButtonAscii.Name = "radioButtonAscii";
            this.radioButtonAscii.Size = new System.Drawing.Size(14, 13);
            this.radioButtonAscii.TabIndex = 13;
            this.radioButtonAscii.TabStop = true;
            this.radioButtonAscii.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 72);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0, 13);
            this.label1.TabIndex = 14;
            // 
            // textBoxDeviation
            // 
            this.textBoxDeviationErrorProvider.SetIconPadding(this.textBoxDeviation, 2);
            this.textBoxDeviation.Location = new System.Drawing.Point(73, 72);
            this.textBoxDeviation.Name = "textBoxDeviation";
            this.textBoxDeviation.Size = new System.Drawing.Size(100, 20);
            this.textBoxDeviation.TabIndex = 15;
            // 
            // textBoxAngle
            // 
            this.textBoxAngleErrorProvider.SetIconPadding(this.textBoxAngle, 2);
            this.textBoxAngle.Location = new System.Drawing.Point(72, 71);
            this.textBoxAngle.Name = "textBoxAngle";
            this.textBoxAngle.Size = new System.Drawing.Size(100, 20);
            this.textBoxAngle.TabIndex = 17;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(8, 71);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(0, 13);
            this.label2.TabIndex = 16;
            // 
            // comboBoxUnits
            // 
            this.comboBoxUnits.FormattingEnabled = true;
            this.comboBoxUnits.Location = new System.Drawing.Point(258, 24);
            this.comboBoxUnits.Name = "comboBoxUnits";
            this.comboBoxUnits.Size = new System.Drawing.Size(121, 21);
            this.comboBoxUnits.TabIndex = 18;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(220, 28);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(0, 13);
            this.label3.TabIndex = 19;
            // 
            // groupBoxAngle
            // 
            this.groupBoxAngle.Controls.Add(this.trackBarAngle);
            this.groupBoxAngle.Controls.Add(this.label2);
            this.groupBoxAngle.Controls.Add(this.textBoxAngle);
            this.groupBoxAngle.Location = new System.Drawing.Point(194, 122);
            this.groupBoxAngle.Name = "groupBoxAngle";
            this.groupBoxAngle.Size = new System.Drawing.Size(189, 100);
            this.groupBoxAngle.TabIndex = 20;
            this.groupBoxAngle.TabStop = false;
            // 
            // groupBoxDeviation
            // 
            this.groupBoxDeviation.Controls.Add(this.trackBarDeviation);
            this.groupBoxDeviation.Controls.Add(this.label1);
            this.groupBoxDeviation.Controls.Add(this.textBoxDeviation);
            this.groupBoxDeviation.Location = new System.Drawing.Point(194, 16);
            this.groupBoxDeviation.Name = "groupBoxDeviation";
            this.groupBoxDeviation.Size = new System.Drawing.Size(189, 100);
            this.groupBoxDeviation.TabIndex = 21;
            this.groupBoxDeviation.TabStop = false;
            // 
            // groupBoxResolution
            // 
            this.groupBoxResolution.Controls.Add(this.checkBoxShowSTL);
            this.groupBoxResolution.Controls.Add(this.groupBoxDeviation);
            this.groupBoxResolution.Controls.Add(this.groupBoxAngle);
            this.groupBoxResolution.Controls.Add(this.radioButtonCustom);
            this.groupBoxResolution.Controls.Add(this.radioButtonFine);
            this.groupBoxResolution.Controls.Add(this.radioButtonCoarse);
            this.groupBoxResolution.Location = new System.Drawing.Point(38, 102);
            this.groupBoxResolution.Name = "groupBoxResolution";
            this.groupBoxResolution.Size = new System.Drawing.Size(412, 238);
            this.groupBoxResolution.TabIndex = 22;
            this.groupBoxResolution.TabStop = false;
            // 
            // groupBoxOutputAs
            // 
            this.groupBoxOutputAs.Controls.Add(this.radioButtonAscii);
            this.groupBoxOutputAs.Controls.Add(this.radioButtonBinary);
            this.groupBoxOutputAs.Controls.Add(this.label3);
            this.groupBoxOutputAs.Controls.Add(this.comboBoxUnits);
            this.groupBoxOutputAs.Location = new System.Drawing.Point(38, 24);
            this.groupBoxOutputAs.Name = "groupBoxOutputAs";
            this.groupBoxOutputAs.Size = new System.Drawing.Size(412, 55);
            this.groupBoxOutputAs.TabIndex = 23;
            this.groupBoxOutputAs.TabStop = false;
            // 
            // textBoxDeviationErrorProvider
            // 
            this.textBoxDeviationErrorProvider.BlinkRate = 1000;
            this.textBoxDeviationErrorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.AlwaysBlink;
            this.textBoxDeviationErrorProvider.ContainerControl = this;
            // 
            // textBoxAngleErrorProvider
            // 
            this.textBoxAngleErrorProvider.BlinkRate = 1000;
            this.textBoxAngleErrorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.AlwaysBlink;
            this.textBoxAngleErrorProvider.ContainerControl = this;
            // 
            // buttonReset
            // 
            this.buttonReset.Location = new System.Drawing.Point(50, 402);
            this.buttonReset.Name = "buttonReset";
            this.buttonReset.Size = new System.Drawing.Size(75, 23);
            this.buttonReset.TabIndex = 24;
            this.buttonReset.UseVisualStyleBackColor = true;
            this.buttonReset.Click += new System.EventHandler(this.buttonReset_Click);
            
            this.imageResolution = new ImageResolution();
            imageResolution.Size = new System.Drawing.Size(100,100);
            this.imageResolution.Location = new System.Drawing.Point(120, 120);
            
            // 
            // ExportOptionsDialogue
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(490, 437);
            this.Controls.Add(this.imageResolution);
            this.Controls.Add(this.buttonReset);
            this.Controls.Add(this.groupBoxOutputAs);
            this.Controls.Add(this.groupBoxResolution);
            this.Controls.Add(this.checkboxDoNotTranslate);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
			
			// load the icon from the embedded resource
			System.Drawing.Bitmap logo = new System.Drawing.Bitmap( System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("SelraLor.SW3DPrintAddin.png") );
			this.Icon = System.Drawing.Icon.FromHandle(logo.GetHicon());
			
            this.Name = "ExportOptionsDialogue";
            ((System.ComponentModel.ISupportInitialize)(this.trackBarAngle)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarDeviation)).EndInit();
            this.groupBoxAngle.ResumeLayout(false);
            this.groupBoxAngle.PerformLayout();
            this.groupBoxDeviation.ResumeLayout(false);
            this.groupBoxDeviation.PerformLayout();
            this.groupBoxResolution.ResumeLayout(false);
            this.groupBoxResolution.PerformLayout();
            this.groupBoxOutputAs.ResumeLayout(false);
            this.groupBoxOutputAs.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxDeviationErrorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxAngleErrorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
        
       
    }
}
