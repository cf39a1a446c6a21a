using AddinExpress.MSO;

namespace ExcelAddin
{
    [global::System.Runtime.InteropServices.Guid("DDB755D6-B8E6-415D-8F8D-0C32431DDC63")]
    [global::System.Runtime.InteropServices.ProgId("Melrivex.ExcelAddin.AddinModule")]
    public partial class AddinModule
    {
        #region Component Designer generated code
        /// <summary>
        /// Required by designer
        /// </summary>
        private System.ComponentModel.IContainer components;
        private ADXRibbonTab adxRibbonTab1;
        private ADXRibbonGroup adxRibbonGroup1;
        private ADXRibbonButton importTrialBalanceButton;
        private System.Windows.Forms.ImageList x76Icons;
        private ADXRibbonGroup adxRibbonGroup2;
        private ADXRibbonButton adxRibbonButton2;
        private ADXRibbonButton adxRibbonButton3;
        private ADXExcelAppEvents adxExcelEvents;
        private ADXRibbonButton adxRibbonButton4;
        private ADXRibbonSeparator adxRibbonSeparator1;
        private ADXOlExplorerMainMenu adxOlExplorerMainMenu1;
        private ADXCommandBarButton adxCommandBarButton2;
        private ADXCommandBarButton adxCommandBarButton3;
        private ADXCommandBarButton adxCommandBarButton4;
        private ADXCommandBarButton adxCommandBarButton5;
        private ADXContextMenu adxContextMenu1;
        private ADXCommandBarButton adxCommandBarButton1;
        private System.Windows.Forms.ImageList x16Icons;
        private ADXRibbonGroup adxRibbonGroup3;
        private ADXRibbonButton adxRibbonButton5;
        private ADXBackstageView adxBackstageView1;
        private ADXBackstageTab adxBackstageTab1;
        private ADXBackstageGroup adxBackstageGroup1;
        private ADXBackstageLabelControl adxBackstageLabelControl1;
        private ADXBackstageHyperlink adxBackstageHyperlink1;
        private ADXBackstageLabelControl versionLabel;
        private ADXBackstageGroup adxBackstageGroup2;
        private ADXBackstageImageControl adxBackstageImageControl1;
        private System.Windows.Forms.ImageList LogoImages;
        private System.Windows.Forms.ImageList LargeLogo;
        private ADXRibbonGroup adxRibbonGroup5;
        private ADXRibbonButton AddReconcileField;
        private ADXRibbonButton ReferenceFormula;
        private ADXRibbonButton ImportAssets;
        private ADXRibbonButton AutoPageBreak;
        private ADXRibbonSeparator adxRibbonSeparator3;
        private ADXRibbonButton UpdateContents;
        private ADXCommandBarButton ShowGeneralLedger;
        private ADXBackstageCheckBox EnableLogging;
        private ADXBackstageLabelControl adxBackstageLabelControl2;
        private ADXRibbonSplitButton importTrialBalanceSplitButton;
        private ADXRibbonMenu adxRibbonMenu1;
        private ADXRibbonButton importMASTrialBalanceButton;
        private ADXRibbonButton importXPATrialBalanceButton;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //NOTE: The following procedure is required by the component designer
        //It can be modified using the component designer.
        //Do not modify it using the code editor.
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
            this.adxRibbonTab1 = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRibbonGroup2 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRibbonButton4 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.LogoImages = new System.Windows.Forms.ImageList(this.components);
            this.adxRibbonSeparator1 = new AddinExpress.MSO.ADXRibbonSeparator(this.components);
            this.adxRibbonButton3 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.x76Icons = new System.Windows.Forms.ImageList(this.components);
            this.adxRibbonButton2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonGroup3 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRibbonButton5 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonSeparator3 = new AddinExpress.MSO.ADXRibbonSeparator(this.components);
            this.AutoPageBreak = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.UpdateContents = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonGroup5 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.AddReconcileField = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ReferenceFormula = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonGroup1 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.importTrialBalanceSplitButton = new AddinExpress.MSO.ADXRibbonSplitButton(this.components);
            this.adxRibbonMenu1 = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.importTrialBalanceButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.importMASTrialBalanceButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.importXPATrialBalanceButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.ImportAssets = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxContextMenu1 = new AddinExpress.MSO.ADXContextMenu(this.components);
            this.adxCommandBarButton1 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.x16Icons = new System.Windows.Forms.ImageList(this.components);
            this.ShowGeneralLedger = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxBackstageView1 = new AddinExpress.MSO.ADXBackstageView(this.components);
            this.adxBackstageTab1 = new AddinExpress.MSO.ADXBackstageTab(this.components);
            this.adxBackstageGroup2 = new AddinExpress.MSO.ADXBackstageGroup(this.components);
            this.adxBackstageImageControl1 = new AddinExpress.MSO.ADXBackstageImageControl(this.components);
            this.LargeLogo = new System.Windows.Forms.ImageList(this.components);
            this.adxBackstageGroup1 = new AddinExpress.MSO.ADXBackstageGroup(this.components);
            this.adxBackstageLabelControl2 = new AddinExpress.MSO.ADXBackstageLabelControl(this.components);
            this.EnableLogging = new AddinExpress.MSO.ADXBackstageCheckBox(this.components);
            this.versionLabel = new AddinExpress.MSO.ADXBackstageLabelControl(this.components);
            this.adxBackstageLabelControl1 = new AddinExpress.MSO.ADXBackstageLabelControl(this.components);
            this.adxBackstageHyperlink1 = new AddinExpress.MSO.ADXBackstageHyperlink(this.components);
            this.adxExcelEvents = new AddinExpress.MSO.ADXExcelAppEvents(this.components);
            this.adxOlExplorerMainMenu1 = new AddinExpress.MSO.ADXOlExplorerMainMenu(this.components);
            this.adxCommandBarButton2 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButton3 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButton4 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButton5 = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            // 
            // adxRibbonTab1
            // 
            this.adxRibbonTab1.Caption = "MELRIVEX";
            this.adxRibbonTab1.Controls.Add(this.adxRibbonGroup2);
            this.adxRibbonTab1.Controls.Add(this.adxRibbonGroup3);
            this.adxRibbonTab1.Controls.Add(this.adxRibbonGroup5);
            this.adxRibbonTab1.Controls.Add(this.adxRibbonGroup1);
            this.adxRibbonTab1.Id = "adxRibbonTab_2586bc738a2f409399386d34d109a4aa";
            this.adxRibbonTab1.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            // 
            // adxRibbonGroup2
            // 
            this.adxRibbonGroup2.Caption = "Connection";
            this.adxRibbonGroup2.Controls.Add(this.adxRibbonButton4);
            this.adxRibbonGroup2.Controls.Add(this.adxRibbonSeparator1);
            this.adxRibbonGroup2.Controls.Add(this.adxRibbonButton3);
            this.adxRibbonGroup2.Controls.Add(this.adxRibbonButton2);
            this.adxRibbonGroup2.Id = "adxRibbonGroup_4edfb234aa4f4c70b398b6ae7a20ba5a";
            this.adxRibbonGroup2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup2.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            // 
            // adxRibbonButton4
            // 
            this.adxRibbonButton4.Caption = "Open Melrivex";
            this.adxRibbonButton4.Id = "adxRibbonButton_f06e1bcc2d5044fb9653b1fe593e54a4";
            this.adxRibbonButton4.Image = 0;
            this.adxRibbonButton4.ImageList = this.LogoImages;
            this.adxRibbonButton4.ImageTransparentColor = System.Drawing.Color.White;
            this.adxRibbonButton4.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            this.adxRibbonButton4.Size = AddinExpress.MSO.ADXRibbonXControlSize.XCS_ImageAndTextLarge;
            this.adxRibbonButton4.OnClick += this.adxRibbonButton4_OnClick;
            // 
            // LogoImages
            // 
            this.LogoImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("LogoImages.ImageStream")));
            this.LogoImages.TransparentColor = System.Drawing.Color.Transparent;
            this.LogoImages.Images.SetKeyName(0, "Icon.png");
            // 
            // adxRibbonSeparator1
            // 
            this.adxRibbonSeparator1.Id = "adxRibbonSeparator_b146cb6a9b304c62835c6e71635127c2";
            this.adxRibbonSeparator1.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            // 
            // adxRibbonButton3
            // 
            this.adxRibbonButton3.Caption = "Refresh Data";
            this.adxRibbonButton3.Id = "adxRibbonButton_009ecf0de1ed426db308e229149f7573";
            this.adxRibbonButton3.Image = 2;
            this.adxRibbonButton3.ImageList = this.x76Icons;
            this.adxRibbonButton3.ImageTransparentColor = System.Drawing.Color.White;
            this.adxRibbonButton3.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            this.adxRibbonButton3.ScreenTip = "Reloads data from the selected Melrivex File";
            this.adxRibbonButton3.Size = AddinExpress.MSO.ADXRibbonXControlSize.XCS_ImageAndTextLarge;
            this.adxRibbonButton3.OnClick += this.adxRibbonButton3_OnClick;
            // 
            // x76Icons
            // 
            this.x76Icons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("x76Icons.ImageStream")));
            this.x76Icons.TransparentColor = System.Drawing.Color.Transparent;
            this.x76Icons.Images.SetKeyName(0, "appbar.layer.up.png");
            this.x76Icons.Images.SetKeyName(1, "appbar.arrow.up.down.png");
            this.x76Icons.Images.SetKeyName(2, "appbar.refresh.clockwise.down.png");
            this.x76Icons.Images.SetKeyName(3, "appbar.settings.png");
            this.x76Icons.Images.SetKeyName(4, "appbar.printer.text.png");
            this.x76Icons.Images.SetKeyName(5, "appbar.new.window.png");
            this.x76Icons.Images.SetKeyName(6, "appbar.deeplink.png");
            this.x76Icons.Images.SetKeyName(7, "appbar.inbox.in.png");
            this.x76Icons.Images.SetKeyName(8, "appbar.page.corner.text.break.png");
            this.x76Icons.Images.SetKeyName(9, "appbar.book.list.png");
            // 
            // adxRibbonButton2
            // 
            this.adxRibbonButton2.Caption = "Connection Settings";
            this.adxRibbonButton2.Id = "adxRibbonButton_da6b13038edc4cd4a4c3da160e19998b";
            this.adxRibbonButton2.Image = 3;
            this.adxRibbonButton2.ImageList = this.x76Icons;
            this.adxRibbonButton2.ImageTransparentColor = System.Drawing.Color.White;
            this.adxRibbonButton2.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            this.adxRibbonButton2.Size = AddinExpress.MSO.ADXRibbonXControlSize.XCS_ImageAndTextLarge;
            this.adxRibbonButton2.OnClick += this.adxRibbonButton2_OnClick;
            // 
            // adxRibbonGroup3
            // 
            this.adxRibbonGroup3.Caption = "Reports";
            this.adxRibbonGroup3.Controls.Add(this.adxRibbonButton5);
            this.adxRibbonGroup3.Controls.Add(this.adxRibbonSeparator3);
            this.adxRibbonGroup3.Controls.Add(this.AutoPageBreak);
            this.adxRibbonGroup3.Controls.Add(this.UpdateContents);
            this.adxRibbonGroup3.Id = "adxRibbonGroup_f00ec345b3684630bc051cd84ccbdafb";
            this.adxRibbonGroup3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup3.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            // 
            // adxRibbonButton5
            // 
            this.adxRibbonButton5.Caption = "Print Report";
            this.adxRibbonButton5.Id = "adxRibbonButton_7b5d717f5589426799171627a549c068";
            this.adxRibbonButton5.Image = 4;
            this.adxRibbonButton5.ImageList = this.x76Icons;
            this.adxRibbonButton5.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton5.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            this.adxRibbonButton5.Size = AddinExpress.MSO.ADXRibbonXControlSize.XCS_ImageAndTextLarge;
            this.adxRibbonButton5.OnClick += this.adxRibbonButton5_OnClick;
            // 
            // adxRibbonSeparator3
            // 
            this.adxRibbonSeparator3.Id = "adxRibbonSeparator_8a91188bf9274dfca3e9531516fc5352";
            this.adxRibbonSeparator3.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            // 
            // AutoPageBreak
            // 
            this.AutoPageBreak.Caption = "Auto Page Break";
            this.AutoPageBreak.Id = "adxRibbonButton_58b4701be4f442bba4cae4fae4991e52";
            this.AutoPageBreak.Image = 8;
            this.AutoPageBreak.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.AutoPageBreak.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            this.AutoPageBreak.Size = AddinExpress.MSO.ADXRibbonXControlSize.XCS_ImageAndTextLarge;
            this.AutoPageBreak.OnClick += this.AutoPageBreak_OnClick;
            // 
            // UpdateContents
            // 
            this.UpdateContents.Caption = "Update Contents";
            this.UpdateContents.Id = "adxRibbonButton_b97395c489614bd28e7e3843e3c3d06a";
            this.UpdateContents.Image = 9;
            this.UpdateContents.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.UpdateContents.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            this.UpdateContents.Size = AddinExpress.MSO.ADXRibbonXControlSize.XCS_ImageAndTextLarge;
            this.UpdateContents.OnClick += this.UpdateContents_OnClick;
            // 
            // adxRibbonGroup5
            // 
            this.adxRibbonGroup5.Caption = "Workpapers";
            this.adxRibbonGroup5.Controls.Add(this.AddReconcileField);
            this.adxRibbonGroup5.Controls.Add(this.ReferenceFormula);
            this.adxRibbonGroup5.Id = "adxRibbonGroup_4df4711c56a744c7ac3e8c0295a3a34d";
            this.adxRibbonGroup5.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup5.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            this.adxRibbonGroup5.Visible = false;
            // 
            // AddReconcileField
            // 
            this.AddReconcileField.Caption = "Add Reconciliation Field";
            this.AddReconcileField.Id = "adxRibbonButton_ffb8b80f095e41ae9b44f49d9f9722a0";
            this.AddReconcileField.Image = 5;
            this.AddReconcileField.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.AddReconcileField.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            this.AddReconcileField.OnClick += this.AddReconcileField_OnClick;
            // 
            // ReferenceFormula
            // 
            this.ReferenceFormula.Caption = "Reference Formula";
            this.ReferenceFormula.Id = "adxRibbonButton_2dfd7e8f04e84e34be1efd186e175cc7";
            this.ReferenceFormula.Image = 6;
            this.ReferenceFormula.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ReferenceFormula.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            this.ReferenceFormula.OnClick += this.ReferenceFormula_OnClick;
            // 
            // adxRibbonGroup1
            // 
            this.adxRibbonGroup1.Caption = "Import";
            this.adxRibbonGroup1.Controls.Add(this.importTrialBalanceSplitButton);
            this.adxRibbonGroup1.Controls.Add(this.ImportAssets);
            this.adxRibbonGroup1.Id = "adxRibbonGroup_a0b6b8849893420fb79be6ea8489fe95";
            this.adxRibbonGroup1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup1.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            // 
            // importTrialBalanceSplitButton
            // 
            this.importTrialBalanceSplitButton.Caption = "Import Trial Balance";
            this.importTrialBalanceSplitButton.Controls.Add(this.adxRibbonMenu1);
            this.importTrialBalanceSplitButton.Id = "adxRibbonSplitButton_1978db2129ac47ce91822fd78c6f8f7b";
            this.importTrialBalanceSplitButton.Image = 1;
            this.importTrialBalanceSplitButton.ImageList = this.x76Icons;
            this.importTrialBalanceSplitButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.importTrialBalanceSplitButton.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            this.importTrialBalanceSplitButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.XCS_ImageAndTextLarge;
            this.importTrialBalanceSplitButton.OnClick += this.importTrialBalance_OnClick;
            // 
            // adxRibbonMenu1
            // 
            this.adxRibbonMenu1.Caption = "adxRibbonMenu1";
            this.adxRibbonMenu1.Controls.Add(this.importTrialBalanceButton);
            this.adxRibbonMenu1.Controls.Add(this.importMASTrialBalanceButton);
            this.adxRibbonMenu1.Controls.Add(this.importXPATrialBalanceButton);
            this.adxRibbonMenu1.Id = "adxRibbonMenu_8a65a1912e6a464a993ad4dc32cd6832";
            this.adxRibbonMenu1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonMenu1.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            // 
            // importTrialBalanceButton
            // 
            this.importTrialBalanceButton.Caption = "Current Selection";
            this.importTrialBalanceButton.Id = "adxRibbonButton_8de69486573d4162afcb9ee6e488d887";
            this.importTrialBalanceButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.importTrialBalanceButton.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            this.importTrialBalanceButton.OnClick += this.importTrialBalance_OnClick;
            // 
            // importMASTrialBalanceButton
            // 
            this.importMASTrialBalanceButton.Caption = "MAS Trial Balance";
            this.importMASTrialBalanceButton.Id = "adxRibbonButton_6604b93f16b24154b74982b04e515270";
            this.importMASTrialBalanceButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.importMASTrialBalanceButton.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            this.importMASTrialBalanceButton.OnClick += this.importMASTrialBalanceButton_OnClick;
            // 
            // importXPATrialBalanceButton
            // 
            this.importXPATrialBalanceButton.Caption = "XPA Trial Balance";
            this.importXPATrialBalanceButton.Id = "adxRibbonButton_bc50280476114cafa431c9172899b085";
            this.importXPATrialBalanceButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.importXPATrialBalanceButton.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            this.importXPATrialBalanceButton.OnClick += this.importXPATrialBalanceButton_OnClick;
            // 
            // ImportAssets
            // 
            this.ImportAssets.Caption = "Import Assets";
            this.ImportAssets.Id = "adxRibbonButton_8f597245856b4068b385a3e1d90f3efe";
            this.ImportAssets.Image = 7;
            this.ImportAssets.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ImportAssets.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            this.ImportAssets.Size = AddinExpress.MSO.ADXRibbonXControlSize.XCS_ImageAndTextLarge;
            this.ImportAssets.OnClick += this.ImportAssets_OnClick;
            // 
            // adxContextMenu1
            // 
            this.adxContextMenu1.CommandBarName = "Cell";
            this.adxContextMenu1.CommandBarTag = "79e7e9ab-7e01-40c3-81d3-4c5e1c4a6fbd";
            this.adxContextMenu1.Controls.Add(this.adxCommandBarButton1);
            this.adxContextMenu1.Controls.Add(this.ShowGeneralLedger);
            this.adxContextMenu1.SupportedApp = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
            this.adxContextMenu1.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
            this.adxContextMenu1.Temporary = true;
            this.adxContextMenu1.UpdateCounter = 16;
            // 
            // adxCommandBarButton1
            // 
            this.adxCommandBarButton1.Caption = "Import Trial Balance";
            this.adxCommandBarButton1.ControlTag = "d77ce546-6662-4777-871d-bab5e650e2bc";
            this.adxCommandBarButton1.Image = 0;
            this.adxCommandBarButton1.ImageList = this.x16Icons;
            this.adxCommandBarButton1.ImageTransparentColor = System.Drawing.Color.White;
            this.adxCommandBarButton1.OlExplorerItemTypes = AddinExpress.MSO.ADXOlExplorerItemTypes.oeitAll;
            this.adxCommandBarButton1.OlInspectorItemTypes = AddinExpress.MSO.ADXOlInspectorItemTypes.oiitAll;
            this.adxCommandBarButton1.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.adxCommandBarButton1.Temporary = true;
            this.adxCommandBarButton1.TooltipText = "Grabs the selection and opens the Melrivex import utility";
            this.adxCommandBarButton1.UpdateCounter = 23;
            this.adxCommandBarButton1.Click += this.adxCommandBarButton1_Click;
            // 
            // x16Icons
            // 
            this.x16Icons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("x16Icons.ImageStream")));
            this.x16Icons.TransparentColor = System.Drawing.Color.Transparent;
            this.x16Icons.Images.SetKeyName(0, "appbar.arrow.up.down.png");
            this.x16Icons.Images.SetKeyName(1, "appbar.list.png");
            this.x16Icons.Images.SetKeyName(2, "appbar.refresh.clockwise.down.png");
            this.x16Icons.Images.SetKeyName(3, "appbar.settings.png");
            this.x16Icons.Images.SetKeyName(4, "Icon.png");
            // 
            // ShowGeneralLedger
            // 
            this.ShowGeneralLedger.Caption = "Show General Ledger";
            this.ShowGeneralLedger.ControlTag = "4be69632-75c4-4c58-b472-bfb244a203d5";
            this.ShowGeneralLedger.Image = 1;
            this.ShowGeneralLedger.ImageList = this.x16Icons;
            this.ShowGeneralLedger.ImageTransparentColor = System.Drawing.Color.White;
            this.ShowGeneralLedger.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.ShowGeneralLedger.Temporary = true;
            this.ShowGeneralLedger.UpdateCounter = 11;
            this.ShowGeneralLedger.Click += this.ShowGeneralLedger_Click;
            // 
            // adxBackstageView1
            // 
            this.adxBackstageView1.Controls.Add(this.adxBackstageTab1);
            this.adxBackstageView1.Id = "adxBackstageView_9f94ac05f8a54493a5f76dbb80c4cffd";
            this.adxBackstageView1.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            this.adxBackstageView1.OnShow += this.adxBackstageView1_OnShow;
            // 
            // adxBackstageTab1
            // 
            this.adxBackstageTab1.Caption = "Melrivex";
            this.adxBackstageTab1.FirstColumn.Add(this.adxBackstageGroup2);
            this.adxBackstageTab1.FirstColumnMaxWidth = 200;
            this.adxBackstageTab1.FirstColumnMinWidth = 200;
            this.adxBackstageTab1.Id = "adxBackstageTab_3dc5be2d0d8a4a52a6506b3649702b79";
            this.adxBackstageTab1.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            this.adxBackstageTab1.SecondColumn.Add(this.adxBackstageGroup1);
            // 
            // adxBackstageGroup2
            // 
            this.adxBackstageGroup2.Id = "adxBackstageGroup_e97408916bcd49afaeba3c63988b8730";
            this.adxBackstageGroup2.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            this.adxBackstageGroup2.ShowCaption = false;
            this.adxBackstageGroup2.TopItems.Add(this.adxBackstageImageControl1);
            // 
            // adxBackstageImageControl1
            // 
            this.adxBackstageImageControl1.Id = "adxBackstageImageControl_86621a6d935e430d923da82d1677ed5a";
            this.adxBackstageImageControl1.Image = 0;
            this.adxBackstageImageControl1.ImageList = this.LargeLogo;
            this.adxBackstageImageControl1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxBackstageImageControl1.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            // 
            // LargeLogo
            // 
            this.LargeLogo.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("LargeLogo.ImageStream")));
            this.LargeLogo.TransparentColor = System.Drawing.Color.Transparent;
            this.LargeLogo.Images.SetKeyName(0, "r_logo.png");
            // 
            // adxBackstageGroup1
            // 
            this.adxBackstageGroup1.BottomItems.Add(this.adxBackstageLabelControl2);
            this.adxBackstageGroup1.BottomItems.Add(this.EnableLogging);
            this.adxBackstageGroup1.Caption = "About Melrivex";
            this.adxBackstageGroup1.Id = "adxBackstageGroup_2d1b568c6fc6438bad376974bbe254e9";
            this.adxBackstageGroup1.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            this.adxBackstageGroup1.TopItems.Add(this.versionLabel);
            this.adxBackstageGroup1.TopItems.Add(this.adxBackstageLabelControl1);
            this.adxBackstageGroup1.TopItems.Add(this.adxBackstageHyperlink1);
            // 
            // adxBackstageLabelControl2
            // 
            this.adxBackstageLabelControl2.Caption = "Logging:";
            this.adxBackstageLabelControl2.Id = "adxBackstageLabelControl_5ea6c9da485e474ea5159de9268f5894";
            this.adxBackstageLabelControl2.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            // 
            // EnableLogging
            // 
            this.EnableLogging.Caption = "Enable detailed logging";
            this.EnableLogging.Id = "adxBackstageCheckBox_cae20ab06e85459d850642a81282260d";
            this.EnableLogging.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            this.EnableLogging.PropertyChanging += this.EnableLogging_PropertyChanging;
            // 
            // versionLabel
            // 
            this.versionLabel.Caption = "Version: ";
            this.versionLabel.Id = "adxBackstageLabelControl_7550e6db408841fdbb5b663dcc9b46f1";
            this.versionLabel.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            // 
            // adxBackstageLabelControl1
            // 
            this.adxBackstageLabelControl1.Caption = "© 2015 by Melrivex Pty Ltd";
            this.adxBackstageLabelControl1.Id = "adxBackstageLabelControl_9159c22a894d46afa7afe4ac46b5ef57";
            this.adxBackstageLabelControl1.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            // 
            // adxBackstageHyperlink1
            // 
            this.adxBackstageHyperlink1.Caption = "http://www.melrivex.example";
            this.adxBackstageHyperlink1.Id = "adxBackstageHyperlink_6996a006c5ea4b53af68c462b9b52b35";
            this.adxBackstageHyperlink1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxBackstageHyperlink1.Ribbons = AddinExpress.MSO.ADXRibbons.rExcelWorkbook;
            // 
            // adxExcelEvents
            // 
            this.adxExcelEvents.SheetBeforeRightClick += this.adxExcelEvents_SheetBeforeRightClick;
            this.adxExcelEvents.WorkbookOpen += this.adxExcelEvents_WorkbookOpen;
            this.adxExcelEvents.WorkbookActivate += this.adxExcelEvents_ActiveWorkbookChange;
            this.adxExcelEvents.WorkbookDeactivate += this.adxExcelEvents_ActiveWorkbookChange;
            this.adxExcelEvents.WindowActivate += this.adxExcelEvents_WindowActivate;
            // 
            // adxOlExplorerMainMenu1
            // 
            this.adxOlExplorerMainMenu1.CommandBarName = "Menu Bar";
            this.adxOlExplorerMainMenu1.CommandBarTag = "772cbfbe-6a53-4364-84b9-758f92f42720";
            this.adxOlExplorerMainMenu1.Controls.Add(this.adxCommandBarButton2);
            this.adxOlExplorerMainMenu1.Controls.Add(this.adxCommandBarButton3);
            this.adxOlExplorerMainMenu1.Controls.Add(this.adxCommandBarButton4);
            this.adxOlExplorerMainMenu1.Controls.Add(this.adxCommandBarButton5);
            this.adxOlExplorerMainMenu1.Temporary = true;
            this.adxOlExplorerMainMenu1.UpdateCounter = 23;
            this.adxOlExplorerMainMenu1.UseForRibbon = true;
            // 
            // adxCommandBarButton2
            // 
            this.adxCommandBarButton2.Caption = "Import Trial Balance";
            this.adxCommandBarButton2.ControlTag = "791542c5-e414-4ea4-9b7e-13607c4f6614";
            this.adxCommandBarButton2.Image = 0;
            this.adxCommandBarButton2.ImageList = this.x16Icons;
            this.adxCommandBarButton2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButton2.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.adxCommandBarButton2.Temporary = true;
            this.adxCommandBarButton2.UpdateCounter = 7;
            this.adxCommandBarButton2.Click += this.adxCommandBarButton2_Click;
            // 
            // adxCommandBarButton3
            // 
            this.adxCommandBarButton3.Caption = "Reload Data from Melrivex";
            this.adxCommandBarButton3.ControlTag = "281cbbf1-acec-4800-9192-5db221accefb";
            this.adxCommandBarButton3.Image = 2;
            this.adxCommandBarButton3.ImageList = this.x16Icons;
            this.adxCommandBarButton3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButton3.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.adxCommandBarButton3.Temporary = true;
            this.adxCommandBarButton3.UpdateCounter = 7;
            this.adxCommandBarButton3.Click += this.adxCommandBarButton3_Click;
            // 
            // adxCommandBarButton4
            // 
            this.adxCommandBarButton4.Caption = "Connection Settings";
            this.adxCommandBarButton4.ControlTag = "0c8ed266-9ebd-486a-99ce-660b446a4e30";
            this.adxCommandBarButton4.Image = 3;
            this.adxCommandBarButton4.ImageList = this.x16Icons;
            this.adxCommandBarButton4.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButton4.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.adxCommandBarButton4.Temporary = true;
            this.adxCommandBarButton4.UpdateCounter = 6;
            this.adxCommandBarButton4.Click += this.adxCommandBarButton4_Click;
            // 
            // adxCommandBarButton5
            // 
            this.adxCommandBarButton5.Caption = "Open Melrivex";
            this.adxCommandBarButton5.ControlTag = "7429fa6c-5c6a-4cc9-b21e-fe72a621db0c";
            this.adxCommandBarButton5.Image = 4;
            this.adxCommandBarButton5.ImageList = this.x16Icons;
            this.adxCommandBarButton5.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButton5.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.adxCommandBarButton5.Temporary = true;
            this.adxCommandBarButton5.UpdateCounter = 6;
            this.adxCommandBarButton5.Click += this.adxCommandBarButton5_Click;
            // 
            // AddinModule
            // 
            this.AddinName = "Melrivex Excel Addin";
            this.Description = "Excel functionality for working with Melrivex files, workpapers and reports";
            this.Images = x76Icons;
            this.RegisterForAllUsers = true;
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
            this.AddinInitialize += this.AddinModule_AddinInitialize;

        }

        #endregion
    }
}
