/*
 * Builds the pages and modal dialogs of a simulated Windows settings and administration surface
 * inside panels of WindowsTaskWindow: security-area cards and their side pages, a scheduled-task
 * list with a two-step wizard, power option editors, a printer preferences dialog and a device
 * settings shell with a navigation column. Answers are written in three ways: into the indexed
 * values array through Record, into named settings through Set, or into practiceSettings. Small
 * helpers (TextAt, ActionAt, EditorDialog, AddDialogButtons, AddField) place labels, buttons and
 * fields at fixed pixel positions and are shared by every page. Dialogs are modal and disposed by
 * using blocks, and their accept handlers validate the input before setting DialogResult.OK, which
 * closes them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;

internal sealed partial class WindowsTaskWindow : Form {
    /// <summary>
    /// Lays the areas out in a four-column grid of 226-px cards on a 232-px pitch: column i%4, row
    /// i/4, so i=5 gives x=20+232=252 and y=144+232=376. SecurityAreaGlyphs is read by the same
    /// index, so its order must match names. The buttons carry no text; the glyph and title are
    /// drawn in each card's Paint handler.
    /// </summary>
    private void ShowQualemexSecurityCards(Panel view){
        string[] names={"病毒和威胁防护","帐户保护","防火墙和网络保护","应用和浏览器控制","设备安全性","设备性能和运行状况","家庭选项"};
        string[] notes={"无需执行任何操作。","无需执行任何操作。","无需执行任何操作。","无需执行任何操作。","查看状态并管理硬件安全功能","无需执行任何操作。","管理你的家人使用设备的方式。"};
        // The copy in name matters because the for variable i is shared across iterations, so a
        // delegate that captured i would see 7 after the loop.
        for(int i=0;i<names.Length;i++){string name=names[i];
            Button card=ButtonAt(view,"",new Rectangle(20+i%4*232,144+i/4*232,226,226),Color.White,Color.White,delegate{OpenQualemexSecurityPage(view,name);});card.AccessibleName=name;
            // glyph is also copied per iteration so that each Paint handler draws its own icon.
            card.FlatAppearance.MouseOverBackColor=Color.FromArgb(244,244,244);string glyph=SecurityAreaGlyphs[i];card.Paint+=delegate(object sender,PaintEventArgs e){Control control=(Control)sender;e.Graphics.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                // The glyph is centred in a 96-px box at the top, and the title in a 44-px band 66
                // px above the bottom edge, inset 16 px on each side.
                using(Font symbol=new Font("Segoe Fluent Icons",42)){DrawQualemexCenteredText(e.Graphics,glyph,symbol,WindowsBlue,new Rectangle(control.Width/2-48,20,96,96));}
                using(Font title=new Font("Segoe UI",11.8f)) DrawQualemexCenteredText(e.Graphics,name,title,Color.Black,new Rectangle(16,control.Height-66,control.Width-32,44));
            };}
    }
    /// <summary>
    /// Chooses content by exact area name, and every y position is absolute on the page. Names with
    /// no branch, such as 病毒和威胁防护 or 防火墙和网络保护, add nothing to the page.
    /// </summary>
    private void ShowQualemexProtectionSidePage(Panel page,string name){
        if(name=="帐户保护"){
            QualemexSideText(page,"帐户和登录安全性。",80,true,20);QualemexSideHeading(page,"Microsoft 帐户",142);
            QualemexSideText(page,"使用 Microsoft 帐户登录，以增强安全性并获得其他好处。",183,true,20);QualemexSideButton(page,"登录",216,114);
            // TextAt returns the label it adds, so the colour can be set on the same statement.
            QualemexSideLink(page,"了解更多信息",257,20);TextAt(page,"要使用 Windows Hello，请登录到 Microsoft。",20,327).ForeColor=Color.FromArgb(209,52,56);
            QualemexSideHeading(page,"Windows Hello",367);QualemexSideText(page,"Windows Hello 尚未设置。",405,true,20);QualemexSideLink(page,"管理登录选项",436,20);
            QualemexSideHeading(page,"动态锁",506);QualemexSideText(page,"动态锁未设置，且可以在设备上使用。",544,true,20);QualemexSideLink(page,"动态锁设置",575,20);
        }else if(name=="应用和浏览器控制")ShowQualemexSmartScreen(page);
        else if(name=="设备安全性"){QualemexSideText(page,"设备内置的安全性。",80,true,20);QualemexSideHeading(page,"内核隔离",139);
            QualemexSideText(page,"基于虚拟化的安全性可保护设备的核心部分。",179,true,20);QualemexSideLink(page,"内核隔离详细信息",209,20);
            QualemexSideText(page,"不支持标准硬件安全性。",267,false,20);QualemexSideLink(page,"了解更多信息",297,20);
        }else if(name=="设备性能和运行状况"){QualemexSideText(page,"设备的运行状况报告。",80,true,20);QualemexSideHeading(page,"运行状况报告",145);
            // The scan time is the current local time at render, on a 12-hour clock with the
            // culture's AM/PM designator.
            QualemexSideText(page,"上次扫描时间:"+DateTime.Now.ToString("dd/MM/yyyy tt hh:mm"),185,true,20);
            string[] checks={"存储容量","应用和软件","Windows 时间服务"};
            // Rows sit 60 px apart (226, 286, 346), with the green bullet 10 px lower than the
            // check name and the status 21 px below it.
            for(int i=0;i<checks.Length;i++){int y=226+i*60;TextAt(page,"●",45,y+10).ForeColor=Color.Green;TextAt(page,checks[i],80,y);TextAt(page,"没有问题",80,y+21).ForeColor=Color.DimGray;}
            QualemexSideHeading(page,"全新启动",441);QualemexSideText(page,"通过安装干净且最新的 Windows 重新开始。这会保留你的个人文件和部分 Windows 设置，并删除一些应用。",479,true,20);
            QualemexSideText(page,"在某些情况下，这可能会改进你的设备的启动和关闭体验、内存使用、Microsoft Store 应用性能、浏览体验和电池使用时间。",534,true,20);
            QualemexSideLink(page,"附加信息",604,20);
        }else if(name=="家庭选项"){QualemexSideText(page,"获取简化家庭数字生活所需的功能。",80,true,20);QualemexSideHeading(page,"家长控制",139);
            string[] labels={"确保孩子连接安全。","设置合理的屏幕使用时间。","跟踪孩子的数字生活。","让你的孩子购买适当的应用和游戏。"};
            string[] notes={"选择孩子在使用 Microsoft Edge 浏览网页时可以访问的网站。","选择你的孩子可以使用其设备的时间和时长。","获取每周活动报告，了解你孩子的联机活动。","选择允许孩子看到和购买的内容。"};
            // The four pairs step by 58 px from y=184, and each note sits 21 px under its label,
            // indented to x=53.
            for(int i=0;i<labels.Length;i++){TextAt(page,labels[i],53,184+i*58);QualemexSideText(page,notes[i],205+i*58,true,53);}
            QualemexSideLink(page,"查看家庭设置",418,20);QualemexSideHeading(page,"快速查看家人的设备",494);
            TextAt(page,"查看家人所有拥有设备的运行状况和安全性。",53,540);QualemexSideText(page,"确保设备为最新，并查看设备安全性和运行状况。",562,true,53);
            QualemexSideLink(page,"查看设备",599,20);TextAt(page,"并非所有时长都提供所有功能。",20,654);
        }
    }
    /// <summary>
    /// Three sections sit 227 px apart (tops at 143, 370 and 597). Each section gets its own
    /// options panel because radio buttons in one container are mutually exclusive, so separate
    /// panels keep the sections independent.
    /// </summary>
    private void ShowQualemexSmartScreen(Panel page){
        QualemexSideText(page,"应用保护和在线安全。",80,true,20);
        string[] names={"检查应用和文件","适用于 Microsoft Edge 的 SmartScreen","适用于 Microsoft Store 应用的 SmartScreen"};
        string[] notes={"Windows Defender SmartScreen 通过检查 Web 中无法识别的应用和文件来帮助保护你的设备。",
            "Windows Defender SmartScreen 筛选器有助于保护你的设备免受恶意网站和下载的危害。",
            "Windows Defender SmartScreen 通过检查 Microsoft Store 应用使用的 Web 内容来保护你的设备。"};
        for(int section=0;section<names.Length;section++){
            string setting=names[section];int top=143+section*227;QualemexSideHeading(page,setting,top);QualemexSideText(page,notes[section],top+36,true,20);
            Panel options=new Panel{Bounds=new Rectangle(20,top+86,360,95)};page.Controls.Add(options);
            // The third section offers only two modes, so it has no 阻止 option.
            string[] modes=section==2?new[]{"警告","关闭"}:new[]{"阻止","警告","关闭"};
            for(int index=0;index<modes.Length;index++){
                string mode=modes[index];RadioButton radio=new RadioButton{Text=mode,AccessibleName=setting+" "+mode,
                    AutoSize=true,Location=new Point(0,index*31),Checked=Setting(SecurityEnvironment,setting,"警告")==mode};
                // The handler is attached only after the initial Checked value is set, so building
                // the page writes nothing.
                radio.CheckedChanged+=delegate{Set(SecurityEnvironment,setting,mode);};options.Controls.Add(radio);
            }
        }
    }

    /// <summary>
    /// Dispatches on the exercisePage string; any other value leaves content empty.
    /// </summary>
    private void ShowExercise(Panel content) {
        switch (exercisePage) {
            case "显示":
                DisplaySettings(content);
                break;
            case "任务计划程序":
                ShowScheduledTasks(content);
                break;
            case "电源和睡眠":
                ShowPower(content);
                break;
        }
    }

    /// <summary>
    /// Shows at most one task row, built from values[0] to values[3] as name, trigger with time,
    /// and status.
    /// </summary>
    private void ShowScheduledTasks(Panel content) {
        TextAt(content, "任务计划程序库", 24, 85);
        ListView tasks = new ListView { Bounds=new Rectangle(24,114,458,144), View=View.Details, FullRowSelect=true, MultiSelect=false, AccessibleName="任务计划程序库" };
        tasks.Columns.Add("名称",210); tasks.Columns.Add("触发器",148); tasks.Columns.Add("状态",82); content.Controls.Add(tasks);
        // The buttons start as null so the refresh closure can refer to them before they exist.
        // refresh is run once, after all three are assigned.
        Button create=null,edit=null,toggle=null;
        // A blank values[0] leaves the list empty. Trim drops the joining space when one part is
        // empty, so trigger 每天 with an empty time shows just 每天.
        Action refresh=delegate{tasks.Items.Clear();string taskName=values[0];if(!string.IsNullOrWhiteSpace(taskName)){var item=new ListViewItem(taskName);item.SubItems.Add((values[1]+" "+values[2]).Trim());item.SubItems.Add(values[3]);tasks.Items.Add(item);}
            // The toggle caption names the opposite of the current status, and edit and toggle are
            // enabled only while a row exists.
            if(edit!=null)edit.Enabled=tasks.Items.Count>0;if(toggle!=null){toggle.Text=values[3]=="启用"?"禁用任务":"启用任务";toggle.Enabled=tasks.Items.Count>0;}
        };
        create=ActionAt(content,"创建基本任务…",24,276,delegate{EditScheduledTask(false);refresh();});edit=ActionAt(content,"任务属性…",162,276,delegate{EditScheduledTask(true);refresh();});
        // The toggle acts only on a selected row. Any status other than 启用, empty included,
        // becomes 启用.
        toggle=ActionAt(content,"启用任务",300,276,delegate{if(tasks.SelectedItems.Count>0){Record(3,values[3]=="启用"?"禁用":"启用");refresh();}});refresh();
    }
    /// <summary>
    /// Runs a two-page wizard in one dialog, with a name page and a trigger page swapped by
    /// Visible; its fields come from question steps 0, 1 and 2.
    /// </summary>
    private void EditBasicScheduledTask(bool editing){using(Form dialog=EditorDialog(editing?"任务属性":"创建基本任务向导",new Size(455,340))){
        Panel namePage=new Panel{Dock=DockStyle.Fill},trigger=new Panel{Dock=DockStyle.Fill,Visible=false};Control name=AddField(namePage,0,20,30,editing?values[0]:"");Label nameError=TextAt(namePage,"",20,110);
        // The cast requires step 1 to define options, because only then does AddField return a
        // ComboBox.
        ComboBox frequency=(ComboBox)AddField(trigger,1,20,30,editing?values[1]:"");Control time=AddField(trigger,2,20,99,editing?values[2]:"");Label status=TextAt(trigger,"",20,181);
        // back is declared before next's handler so that handler can enable it on the page switch.
        dialog.Controls.Add(namePage);dialog.Controls.Add(trigger);Button back=null,next=null;next=AddDialogButtons(dialog,"下一步",delegate{
            // The name check runs on both pages, so an emptied name blocks finishing too.
            if(name.Text.Trim().Length==0){nameError.Text="请输入任务名称。";name.Focus();return;}
            // The start time must have the same time of day as values[2]. If values[2] does not
            // parse, finishing never succeeds.
            if(trigger.Visible){if(frequency.Text.Length==0){status.Text="请选择触发器。";frequency.Focus();return;}if(!TimesAreEquivalent(time.Text,values[2])){status.Text="起始时间不正确。";time.Focus();return;}
                // The result goes to named settings in SecurityEnvironment, not to values; editing
                // keeps the existing status, and a new task starts as 就绪.
                Set(SecurityEnvironment,"任务名称",name.Text);Set(SecurityEnvironment,"触发器",frequency.Text);Set(SecurityEnvironment,"任务时间",time.Text);Set(SecurityEnvironment,"任务状态",editing?Setting(SecurityEnvironment,"任务状态","就绪"):"就绪");dirty=true;dialog.DialogResult=DialogResult.OK;return;}
            // The first press on the name page only switches pages and relabels next as 完成. back
            // joins the right-to-left button row, so it sits left of cancel.
            namePage.Visible=false;trigger.Visible=true;back.Enabled=true;next.Text="完成";});back=new Button{Text="上一步",AutoSize=true,Enabled=false};back.Click+=delegate{trigger.Visible=false;namePage.Visible=true;back.Enabled=false;next.Text="下一步";};next.Parent.Controls.Add(back);
        dialog.ShowDialog(this);
    }}
    /// <summary>
    /// Both strings are parsed with the current culture and only the time of day is compared, so
    /// 9:30 and 09:30:00 match but 9:30 PM and 9:30 do not.
    /// </summary>
    private static bool TimesAreEquivalent(string entered,string recorded){DateTime enteredTime,recordedTime;return DateTime.TryParse(entered,out enteredTime)&&DateTime.TryParse(recorded,out recordedTime)&&enteredTime.TimeOfDay==recordedTime.TimeOfDay;}
    /// <summary>
    /// Each button edits a pair of question steps: 1 and 2, or 0 and 3.
    /// </summary>
    private void ShowPower(Panel content) {
        TextAt(content, "接通电源", 24, 85);
        ActionAt(content, "屏幕和睡眠…", 24, 116, delegate { EditOptions(this, "屏幕和睡眠", 1, 2); });
        ActionAt(content, "其他电源设置…", 24, 169, delegate { EditOptions(this, "电源选项", 0, 3); });
    }
    /// <summary>
    /// The dialog grows 66 px per field, so two indices give a client height of 105+132=237, and
    /// the error label sits just under the last field.
    /// </summary>
    private void EditOptions(Form owner,string title,params int[] indices){using(Form dialog=EditorDialog(title,new Size(450,105+66*indices.Length))){
        // The Select overload's second argument is the field's position, not its step index. It
        // places fields at y=22, 88 and so on.
        Control[] fields=indices.Select(delegate(int index,int position){return AddField(dialog,index,20,22+66*position);}).ToArray();Label error=TextAt(dialog,"",20,28+66*indices.Length);
        AddDialogButtons(dialog,"确定",delegate{
            // A combo box is valid when something is selected; a text field needs a non-negative
            // integer, so 15 passes but -1 or 15分钟 fails and the first bad field gets focus.
            foreach(Control field in fields){string text=field.Text.Trim();int value;bool valid=field is ComboBox?!string.IsNullOrEmpty(text):int.TryParse(text,out value)&&value>=0;if(!valid){error.Text="请输入有效数值。";field.Focus();return;}}
            // Nothing is recorded until every field passes, and Record skips values that have not
            // changed.
            for(int i=0;i<fields.Length;i++)Record(indices[i],fields[i].Text.Trim());dialog.DialogResult=DialogResult.OK;});dialog.ShowDialog(owner);
    }}
    /// <summary>
    /// Puts the step's label at (x,y) and a 310-px field 24 px below it. initial overrides
    /// values[index], and null falls back to it and then to an empty string.
    /// </summary>
    private Control AddField(Control parent, int index, int x, int y, string initial = null) {
        Criterion step = question.steps[index];
        TextAt(parent, step.label, x, y);
        Control field; string value = initial ?? values[index] ?? "";
        // Steps without options get a free text box capped at 80 characters.
        if (step.options == null) field = new TextBox { Text=value, MaxLength=80 };
        else { var combo = new ComboBox { DropDownStyle=ComboBoxStyle.DropDownList }; combo.Items.AddRange(step.options); combo.SelectedIndex=combo.FindStringExact(value); field=combo; }
        field.AccessibleName=step.label; field.Location=new Point(x,y+24); field.Width=310; parent.Controls.Add(field); return field;
    }
    /// <summary>
    /// A null stored value compares as empty, and the ordinal comparison means rewriting the same
    /// text leaves dirty unchanged.
    /// </summary>
    private void Record(int index,string value){if(string.Equals(values[index]??"",value,StringComparison.Ordinal))return;values[index]=value;dirty=true;}
    /// <summary>
    /// Makes a fixed-size, non-taskbar dialog centred on its owner that inherits the window's font.
    /// </summary>
    private Form EditorDialog(string title,Size size){return new Form{Text=title,Font=Font,ClientSize=size,FormBorderStyle=FormBorderStyle.FixedDialog,StartPosition=FormStartPosition.CenterParent,
        MinimizeBox=false,MaximizeBox=false,ShowInTaskbar=false};}
    /// <summary>
    /// Docks a right-to-left row at the bottom, so the accept button is rightmost. It does not
    /// close the dialog by itself; accept must set DialogResult. Enter clicks it as the
    /// AcceptButton, and a null cancelCaption omits the cancel button.
    /// </summary>
    private static Button AddDialogButtons(Form dialog,string caption,Action accept,string cancelCaption="取消"){
        FlowLayoutPanel row=new FlowLayoutPanel{FlowDirection=FlowDirection.RightToLeft,Dock=DockStyle.Bottom,Height=56,Padding=new Padding(12,10,12,4)};
        Button ok=new Button{Text=caption,AutoSize=true};ok.Click+=delegate{accept();};row.Controls.Add(ok);
        // Cancel closes through its DialogResult, and Esc also triggers it as the CancelButton.
        if(cancelCaption!=null){Button cancel=new Button{Text=cancelCaption,AutoSize=true,DialogResult=DialogResult.Cancel};row.Controls.Add(cancel);dialog.CancelButton=cancel;}
        dialog.AcceptButton=ok;dialog.Controls.Add(row);return ok;
    }
    /// <summary>
    /// Every action button is 128 by 33 px.
    /// </summary>
    private static Button ActionAt(Control parent,string caption,int x,int y,Action action){
        return ButtonAt(parent,caption,new Rectangle(x,y,128,33),SystemColors.Control,SystemColors.ControlText,action);
    }
    private static Label TextAt(Control parent,string caption,int x,int y){Label label=new Label{Text=caption,Location=new Point(x,y),AutoSize=true};parent.Controls.Add(label);return label;}
    /// <summary>
    /// Opens a two-tab print preferences dialog for device. Defaults are overridden from one of
    /// three stores, and save writes back to the same store: the printer settings when wz2026 is
    /// set and device matches the stored printer name (or model), else values for the graded
    /// handout printer, else practiceSettings keyed as device/label.
    /// </summary>
    private void PrinterPreferences(string device){
        // preferences starts from these defaults, which apply when no source below supplies one.
        // The recorded answers are read from the field this.values.
        string[] labels={"纸张","方向","单双面","份数"},preferences={"A4","纵向","单面","1"};
        bool graded=IsPreferencesQuestion&&device==HandoutPrinter;
        for(int i=0;i<labels.Length;i++){
            // The chosen store is the same for every label; only the key changes.
            if(question.wz2026&&device==Setting("printer","打印机名称",Setting("printer","打印机型号","")))preferences[i]=Setting("printer",labels[i],preferences[i]);
            else if(graded&&!string.IsNullOrEmpty(this.values[i]))preferences[i]=this.values[i];
            else if(!graded&&practiceSettings.TryGetValue(device+"/"+labels[i],out string saved))preferences[i]=saved;
        }
        using(Form dialog=EditorDialog(device+" 打印首选项",new Size(488,348))){
            TabControl tabs=new TabControl{Dock=DockStyle.Fill,AccessibleName="打印设置选项卡"};TabPage layoutTab=new TabPage("布局"){UseVisualStyleBackColor=true};TabPage paperTab=new TabPage("纸张/质量"){UseVisualStyleBackColor=true};
            tabs.TabPages.Add(layoutTab);tabs.TabPages.Add(paperTab);dialog.Controls.Add(tabs);
            GroupBox orientation=new GroupBox{Text="方向",Bounds=new Rectangle(14,12,231,97)};layoutTab.Controls.Add(orientation);
            RadioButton portrait=new RadioButton{Text="纵向",AccessibleName="纵向",Bounds=new Rectangle(16,26,175,28)},landscape=new RadioButton{Text="横向",AccessibleName="横向",Bounds=new Rectangle(16,56,175,28)};
            // Only the exact value 横向 selects landscape; anything else falls back to portrait.
            orientation.Controls.AddRange(new Control[]{portrait,landscape});landscape.Checked=preferences[1]=="横向";portrait.Checked=!landscape.Checked;
            ComboBox duplex=new ComboBox{AccessibleName="单双面",Bounds=new Rectangle(16,160,228,30),DropDownStyle=ComboBoxStyle.DropDownList};
            duplex.Items.AddRange(new[]{"单面","双面长边翻转","双面短边翻转"});duplex.SelectedItem=preferences[2];
            TextAt(layoutTab,"双面打印",16,132);layoutTab.Controls.Add(duplex);
            TextAt(paperTab,"纸张大小",20,24);ComboBox paperBox=new ComboBox{AccessibleName="纸张",Bounds=new Rectangle(20,56,225,30),DropDownStyle=ComboBoxStyle.DropDownList};paperBox.Items.AddRange(new[]{"A3","A4","A5"});paperBox.SelectedItem=preferences[0];paperTab.Controls.Add(paperBox);
            // Copies are clamped to 1–999, so 0 becomes 1 and 1500 becomes 999. An unparseable
            // value keeps 1, the value that Minimum forced.
            TextAt(paperTab,"份数",20,121);NumericUpDown copies=new NumericUpDown{AccessibleName="份数",Bounds=new Rectangle(20,153,93,30),Minimum=1,Maximum=999};decimal parsedCopies;if(decimal.TryParse(preferences[3],out parsedCopies))copies.Value=Math.Max(1,Math.Min(999,parsedCopies));paperTab.Controls.Add(copies);
            Panel preview=new Panel{Bounds=new Rectangle(265,24,175,190),BackColor=Color.FromArgb(243,243,243),AccessibleName="纸张方向预览"};
            preview.Paint+=delegate(object sender,PaintEventArgs e){Control p=(Control)sender;e.Graphics.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // The sheet swaps 92×130 for 130×92 and is centred in the 175×190 panel: portrait
                // at (41,30), landscape at (22,49).
                Size sheet=landscape.Checked?new Size(130,92):new Size(92,130);
                Rectangle bounds=new Rectangle((p.Width-sheet.Width)/2,(p.Height-sheet.Height)/2,sheet.Width,sheet.Height);
                e.Graphics.FillRectangle(Brushes.White,bounds);e.Graphics.DrawRectangle(Pens.DimGray,bounds);
            };
            layoutTab.Controls.Add(preview);
            // Rewrites the preview's accessible name with tokens picked by orientation (and by
            // duplex under wz2026), then repaints.
            EventHandler refresh=delegate{
                if(question.wz2026){
                    bool isLandscape=landscape.Checked,doubleSided = duplex.SelectedItem as string != "单面";
                    preview.AccessibleName="纸张方向预览 $c="+(isLandscape?"3,6,9":"2,5,8")+"$"+(doubleSided?"(幅面1800×1200)":"(幅面1500×1050)")+"2026年188DH项目";
                }else preview.AccessibleName="纸张方向预览 $c="+(landscape.Checked?"3,6,9":"2,5,8")+"$ 2026年115HE项目";
                preview.Refresh();};
            // Only orientation changes run refresh, so the name starts as the plain panel name
            // until the first toggle.
            landscape.CheckedChanged+=refresh;
            // The 高级 button exists only under wz2026. Its modal window snapshots the orientation
            // when opened, and its disabled close button is the AcceptButton, so Enter does
            // nothing there.
            if(question.wz2026)ActionAt(layoutTab,"高级",263,221,delegate{
                    using(Form advancedWindow=new Form{Owner=dialog,StartPosition=FormStartPosition.CenterParent,Text="高级打印设置",ClientSize=new Size(390,300),MinimizeBox=false,MaximizeBox=false,ShowInTaskbar=false,FormBorderStyle=FormBorderStyle.FixedDialog})using(PrintOrientationPreview advancedPreview=new PrintOrientationPreview(){Landscape=landscape.Checked,Bounds=new Rectangle(104,14,182,177),AccessibleName="纸张方向预览 $c="+(landscape.Checked?"2,7":"1,6")+"$"})using(Button closeAdvanced=new Button{Text="关闭",Enabled=false,Location=new Point(298,246),ClientSize=new Size(72,28)}){
                        advancedWindow.Controls.Add(advancedPreview);advancedWindow.Controls.Add(closeAdvanced);advancedWindow.AcceptButton=closeAdvanced;advancedWindow.ShowDialog(dialog);
                    }
                });
            // Captures all four controls, with copies in invariant digits, and writes each label
            // to the store picked on load; dirty is set even when nothing changed.
            Action save=delegate{string[] current={paperBox.SelectedItem as string,landscape.Checked?"横向":"纵向",duplex.SelectedItem as string,((int)copies.Value).ToString(CultureInfo.InvariantCulture)};for(int i=0;i<labels.Length;i++){if(question.wz2026&&device==Setting("printer","打印机名称",Setting("printer","打印机型号","")))Set("printer",labels[i],current[i]);else if(graded)Record(i,current[i]);else practiceSettings[device+"/"+labels[i]]=current[i];}dirty=true;};
            // OK saves and closes; 应用 saves without closing and is enabled only after a change.
            Button ok=AddDialogButtons(dialog,"确定",delegate{save();dialog.DialogResult=DialogResult.OK;}),apply=new Button{Text="应用",AutoSize=true,Enabled=false};
            // apply is added after OK and cancel in the right-to-left row, so it ends up leftmost.
            ok.Parent.Controls.Add(apply);EventHandler changed=delegate{apply.Enabled=true;};
            landscape.CheckedChanged+=changed;paperBox.SelectedIndexChanged+=changed;duplex.SelectedIndexChanged+=changed;copies.ValueChanged+=changed;apply.Click+=delegate{save();apply.Enabled=false;};
            dialog.ShowDialog(this);
        }
    }

    /// <summary>
    /// Rebuilds view as a settings window with device navigation, saving the current icon so that
    /// home can restore it.
    /// </summary>
    private void ShowDeviceSettings(Panel view,string selected=null,Action back=null,string backName="返回声音"){
        bool imported=question.environment=="qualemex-devices";
        Clear(view);Icon homeIcon=Icon;Text=DeviceSettingsTitle;if(DeviceSettingsIcon.Value!=null)Icon=DeviceSettingsIcon.Value;
        // Resizes only outside the qualemex-devices environment and only when the client area is
        // exactly 1100×630. For example, Left=1000 on a 1920-wide work area with width 1352 clamps
        // to min(1000,568)=568.
        if(!imported&&ClientSize==new Size(1100,630)){
            Rectangle screen=Screen.FromControl(this).WorkingArea;
            // Top-level launches mirror Windows 11 Settings: a fresh 1352×715
            // window when the user's display can hold it, while always
            // remaining inside the visible work area.  Internal returns
            // preserve the already-opened window size and position.
            Size=new Size(Math.Min(1352,screen.Width),Math.Min(715,screen.Height));
            Location=new Point(Math.Max(screen.Left,Math.Min(Left,screen.Right-Width)),Math.Max(screen.Top,Math.Min(Top,screen.Bottom-Height)));
        }
        QualemexScrollChrome.MatchWindowBorder(Handle);
        QualemexScrollPanel side=new QualemexScrollPanel{Dock=DockStyle.Left,Width=324,
            BackColor=Color.FromArgb(229,229,229),Name="device-navigation"};QualemexScrollPanel page=new QualemexScrollPanel{Dock=DockStyle.Fill,BackColor=Color.White,Name="device-content"};
        // The Fill page is added before the Left bar so docking places the bar first and the page
        // takes the remaining space.
        view.Controls.Add(page);
        view.Controls.Add(side);
        // rows maps each navigation title to its button and is handed to DevicePage together with
        // the page and side panels.
        Dictionary<string,Button> rows=new Dictionary<string,Button>();Action home=delegate{Icon=homeIcon;if(imported)ShowQualemexSettingsLauncher(view,true);else ShowHome(view);};
        // The back link uses backName and back when a caller supplies back, and otherwise returns
        // to settings through home.
        AddQualemexSettingsBack(side,back==null?"返回设置":backName,back??home);QualemexLauncherRow(side,"主页",null,"\uE80F",new Rectangle(0,51,324,46),side.BackColor,Color.Black,home,39);
        Label category=new Label{Text="设备",Font=new Font(Font,FontStyle.Bold),AutoSize=true,Location=new Point(15,158)};side.Controls.Add(category);
        string[] choices={"蓝牙和其他设备","打印机和扫描仪","鼠标","输入","笔和 Windows Ink","自动播放","USB"};
        // icons is parallel to choices, so both arrays must keep the same order and length.
        string[] icons={"\uE702","\uE749","\uE962","\uE765","\uE76D","\uE768","\uE88E"};
        Action<string> open=null;
        open=DevicePage(page,side,rows,back??home);
        for(int i=0;i<choices.Length;i++){string title=choices[i];
            // Each row is 48 px high from y=201, and title is copied per iteration so each click
            // opens its own page.
            Button row=QualemexLauncherRow(side,title,null,icons[i],new Rectangle(0,201+i*48,324,48),side.BackColor,Color.Black,delegate{open(title);},40+i);
            // A row whose colour differs from the bar gets a 3-px blue accent, inset 12 px top and
            // bottom.
            row.Paint+=delegate(object sender,PaintEventArgs e){if(row.BackColor!=side.BackColor)using(Brush accent=new SolidBrush(WindowsBlue))e.Graphics.FillRectangle(accent,0,12,3,row.Height-24);};
            rows[title]=row;}
        AddQualemexLauncherSearch(side,new Rectangle(16,104,291,32),choices,open);
        // Opens selected when given; otherwise printer or preferences questions start on 打印机和扫描仪
        // and all others on 蓝牙和其他设备.
        open(selected??(question.environment=="printer"||IsPreferencesQuestion?"打印机和扫描仪":"蓝牙和其他设备"));
    }
    
    private void ShowDevicePrinterHeader(Panel page,Action wizard){
        QualemexSideHeading(page,"添加打印机和扫描仪",80);
        Button add=DeviceAddButton(page,"添加打印机或扫描仪",133,462);add.AccessibleName="＋  添加打印机或扫描仪";
        Control wizardLink=DeviceLink(page,"我需要的打印机不在列表中",203,wizard,15);wizardLink.AccessibleName="我需要的打印机不在列表中";
        QualemexSideHeading(page,"打印机和扫描仪",244);
        DevicePrinterNote(page,"启用此项后，Windows 会将默认打印机设置为你在当前位置最近使用的\r\n打印机。",438);
    }
    /// <summary>
    /// Places a grey note at x=16 on the page.
    /// </summary>
    private void DevicePrinterNote(Panel page,string text,int y){Label label=TextAt(page,text,16,y);label.ForeColor=Color.DimGray;}
    /// <summary>
    /// Centres the text both ways in bounds and wraps at word breaks.
    /// </summary>
    private static void DrawQualemexCenteredText(Graphics graphics,string text,Font font,Color color,Rectangle bounds){TextRenderer.DrawText(graphics,text,font,bounds,color,TextFormatFlags.HorizontalCenter|TextFormatFlags.VerticalCenter|TextFormatFlags.WordBreak);}
    /// <summary>
    /// The sheet of the advanced print settings, centred like the one on the layout tab.
    /// </summary>
    private sealed class PrintOrientationPreview:Control{
        /// <summary>
        /// Read only in OnPaint, so it must be set before the control is first shown.
        /// </summary>
        public bool Landscape;
        public PrintOrientationPreview(){BackColor=Color.FromArgb(243,243,243);}
        /// <summary>
        /// Uses the same sheet sizes and centring as the layout-tab preview.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e){Size sheet=Landscape?new Size(130,92):new Size(92,130);Rectangle bounds=new Rectangle((Width-sheet.Width)/2,(Height-sheet.Height)/2,sheet.Width,sheet.Height);e.Graphics.FillRectangle(Brushes.White,bounds);e.Graphics.DrawRectangle(Pens.DimGray,bounds);}
    }

    /// <summary>
    /// Makes a text-less 60-px button whose top is 10 px above y; its click does nothing, and its
    /// caption is painted from x=40.
    /// </summary>
    private Button DeviceAddButton(Panel page,string text,int y,int width){
        Button add=ButtonAt(page,"",new Rectangle(20,y-10,width,60),Color.White,Color.Black,delegate{ });
        add.AccessibleName="＋  "+text;add.FlatAppearance.MouseOverBackColor=Color.FromArgb(230,230,230);
        add.Paint+=delegate(object sender,PaintEventArgs e){Button button=(Button)sender;e.Graphics.SmoothingMode=System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            using(Font labelFont=new Font("Segoe UI",10.9f)) DrawQualemexCenteredText(e.Graphics,"＋  "+text,labelFont,Color.Black,new Rectangle(40,0,button.Width-48,button.Height));
        };return add;
    }
}
