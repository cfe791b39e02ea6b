/*
 * Builds a set of settings pages inside panels passed in by the caller, using shared layout
 * helpers for captions, toggles, pickers and links. Values are kept in two ways. Keyed values go
 * through ReadQualemexSetting and SaveQualemexSetting. Labelled values go through Setting and Set,
 * which use the current question's step record when both the environment and the label match a
 * step, and otherwise use practiceSettings under "environment/label". Most pages add the filling
 * scroll body before the top header. WinForms docks the last-added control first, so the header
 * takes the top strip and the body fills what is left.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
internal sealed partial class WindowsTaskWindow : Form
{
/// <summary>
/// The page has a fixed header and a scrolling body sized to 624 pixels. The three focus modes are
/// stored under "focus", and a missing value counts as "关".
/// </summary>
void ShowFocusSettings(Panel content)
{
Panel focusHeader=new Panel{Dock=DockStyle.Top,Height=72,BackColor=Color.White};Heading(focusHeader,"专注助手",17,14);
QualemexScrollPanel body=new QualemexScrollPanel{Dock=DockStyle.Fill,Name="focus-scroll",BackColor=Color.White,AutoScrollMinSize=new Size(0,624)};content.Controls.Add(body);content.Controls.Add(focusHeader);
AddQualemexSettingsHelp(QualemexSettingsRightPanel(body),1,95);
DisplayCaption(body,"选择你希望看到和听到的通知，以便能够保持关注。其余通知将直接进入操作中心，你可以随时查看。",16,1,false,395);
// choices, notes and tops are parallel arrays read by the same index. The gap between 113 and 185
// leaves room for the link at 148, which sits under the second choice's note.
string[]choices={"关","仅优先通知","仅限闹钟"};string[]notes={"获取来自应用和联系人的所有通知。","仅查看优先级列表中选定的通知。其余通知将直接进入操作中心。","隐藏除闹钟外的所有通知。"};int[]tops={61,113,185};
for(int i=0;i<choices.Length;i++)
{
// mode and choice are declared inside the loop, so each handler captures its own pair.
// CheckedChanged fires on both the radio being cleared and the one being set. Saving only when
// Checked is true stores the new mode exactly once.
string mode=choices[i];int y=tops[i];RadioButton choice=new RadioButton{Text=mode,AccessibleName=mode,Bounds=new Rectangle(17,y,280,25),Checked=(ReadQualemexSetting("focus")??"关")==mode};PaintNoticeChoice(choice,()=>choice.Checked,true);choice.CheckedChanged+=delegate{if(choice.Checked)SaveQualemexSetting("focus",mode);};body.Controls.Add(choice);DisplayCaption(body,notes[i],45,y+25,false,440,true);
}
DisplayLink(body,"自定义优先列表",45,148,null);
DisplayCaption(body,"自动规则",16,257,true);DisplayCaption(body,"选择不想被打扰的时间和活动，并且专注助手会自动打开。",16,292,false,0,true);
// The four arrays are parallel and indexed together. Only rulesIds bounds the loop, so the others
// must be at least as long.
string[]rulesIds={"focusTime","focusProjection","focusGaming","focusFullscreen"};string[]rules={"在这些时间段内","当我在使用投影时","当我玩游戏时","在全屏模式下使用应用时"};string[]icons={"\uE823","\uE7F4","\uE7FC","\uE740"};string[]details={"20:00 - 7:00; 仅优先通知","仅限闹钟","仅优先通知","仅限闹钟"};
for(int i=0;i<rulesIds.Length;i++)
{
// Rows are 64 pixels apart from y=330, so the fourth rule sits at 522, above the summary check at
// 574. The first rule passes "关" as its initial state and the others pass "开".
int y=330+i*64;SoundGlyph(body,icons[i],29,y+6,21);DisplayCaption(body,rules[i],76,y+4);DisplayCaption(body,details[i],76,y+24,false,0,true);DisplayToggle(body,rules[i],rulesIds[i],333,y,i==0?"关":"开");
}
NoticeCheck(body,"focusSummary","向我展示我在专注助手打开时错过的内容",17,574,true,30);
}
void ShowPowerSettings(Panel content)
{
// The body is placed at a fixed y=72 below the heading rather than docked, and it does not scroll.
Heading(content,"电源和睡眠",16,15);Panel body=new Panel{Location=new Point(0,72),Width=980,Height=356,BackColor=Color.White};content.Controls.Add(body);
Panel right=QualemexSettingsRightPanel(body);right.Height=352;DisplayCaption(right,"节省电量并延长电池使用时间",0,1,false,0);DisplayCaption(right,"通过选择更短的屏幕显示时长和睡眠设置，延长电池使用时间。",0,29,false,215,true);DisplayCaption(right,"相关设置",0,120);DisplayLink(right,"其他电源设置",0,140,null);AddQualemexSettingsHelp(right,214,308);
string[]labels={"1分钟","2分钟","3分钟","5分钟","10分钟","15分钟","20分钟","25分钟","30分钟","45分钟","1小时","2小时","3小时","4小时","5小时","从不"};
// Group 0 is the screen timeout, stored under "screen". Group 1 is sleep, stored under "sleep",
// and is drawn 153 pixels lower.
for(int group=0;group<2;group++)
{
bool sleep=group==1;int basey=group*153;string key=sleep?"sleep":"screen";string chooser=sleep?"接通电源时进入睡眠状态":"接通电源时关闭屏幕";DisplayCaption(body,sleep?"睡眠":"屏幕",16,basey+2,true);
// Spaces are stripped from the stored value before the lookup, so "30 分钟" matches "30分钟". An
// unknown value gives IndexOf -1, which Math.Max turns into 0 ("1分钟"). The defaults resolve to
// index 5 (15分钟) for the screen and index 8 (30分钟) for sleep. The index is set before the handler
// is attached, so the initial selection is not saved.
DisplayCaption(body,sleep?"在接通电源的情况下，电脑在经过以下时间后进入睡眠状态":"在接通电源的情况下，经过以下时间后关闭",16,basey+46);QualemexDateComboBox combo=new QualemexDateComboBox(true,false){ClosedSelectionHeight=24,Bounds=new Rectangle(17,basey+71,180,33),AccessibleName=chooser};combo.Items.AddRange(labels);string initial=(ReadQualemexSetting(key)??(sleep?"30分钟":"15分钟")).Replace(" ","");combo.SelectedIndex=Math.Max(0,Array.IndexOf(labels,initial));combo.SelectedIndexChanged+=delegate{SaveQualemexSetting(key,combo.SelectedItem.ToString());};body.Controls.Add(combo);
}
}
/// <summary>
/// Adds a 69-pixel header with the title and a scroll body whose scroll height is the given height,
/// and returns the body. The body is named after the title plus "内容".
/// </summary>
Panel SystemPreferencesBody(Panel content,string title,int height)
{
Panel header=new Panel{Dock=DockStyle.Top,Height=69,BackColor=Color.White};Heading(header,title,18,8);QualemexScrollPanel body=new QualemexScrollPanel{Dock=DockStyle.Fill,BackColor=Color.White,Name=title+"内容",AutoScrollMinSize=new Size(0,height)};content.Controls.Add(body);content.Controls.Add(header);return body;
}
void ShowStorageSettings(Panel content,Panel view,Action back)
{
// The configuration link swaps the whole view to ShowStorageConfiguration and passes back on, so
// that page can return here.
Panel body=SystemPreferencesBody(content,"存储",734);DisplayCaption(body,"存储感知可以通过删除不需要的文件(例如临时文件和回收站中的内容)自动释放空间。",17,8,false,405);DisplayToggle(body,"存储感知","storage",18,49,"关");DisplayLink(body,StorageConfiguration,17,82,delegate{ShowStorageConfiguration(view,back);});Label disk=TextAt(body,"本地磁盘(C:) - 99.4 GB",17,160);disk.Font=new Font(Font.FontFamily,18);
// used is the pixel width of the blue fill, not a percentage: here 68 of the 446-pixel track is
// filled.
StorageUsageBar(body,18,206,446,15,68);DisplayCaption(body,"已使用 18.8 GB",17,222,false,0,true);DisplayCaption(body,"80.5 GB 可用",384,222,false,0,true);
DisplayCaption(body,"存储空间的使用情况和可以使用情况如下。",17,251);StorageCategory(body,"应用和功能","1.62 GB","卸载未使用或不想要的应用和功能","\uE765",287,75);StorageCategory(body,"临时文件","206 MB","选择要删除的临时文件","\uE74D",354,14);DisplayLink(body,"显示更多类别",17,421,null);
DisplayCaption(body,"更多存储设置",17,490,true);string[]links={"查看其他驱动器上的存储使用情况","更改新内容的保存位置","管理存储空间","优化驱动器"};for(int i=0;i<links.Length;i++)DisplayLink(body,links[i],17,526+i*39,null);
Panel right=QualemexSettingsRightPanel(body);right.Height=340;DisplayCaption(right,"让你的电脑告别杂乱",0,8);DisplayCaption(right,"当存储感知处于打开状态时，它将仅在电脑空间不足时释放空间。若要立即清理未使用的文件，请选择“配置存储感知”或立即运行存储感知，然后选择“立即清理”。",0,35,false,213,true);AddQualemexSettingsHelp(right,183,276);
}
/// <summary>
/// Draws a grey track with a blue panel docked to its left edge. The blue panel's width is the used
/// amount in pixels.
/// </summary>
void StorageUsageBar(Panel body,int x,int y,int width,int height,int used)
{
Panel bar=new Panel{Bounds=new Rectangle(x,y,width,height),BackColor=Color.FromArgb(204,204,204)};bar.Controls.Add(new Panel{Dock=DockStyle.Left,Width=used,BackColor=WindowsBlue});body.Controls.Add(bar);
}
/// <summary>
/// The glyph is drawn in the Segoe MDL2 Assets icon font. The amount is right-aligned at x=402, and
/// the thin bar is 393 pixels wide and 5 pixels high.
/// </summary>
void StorageCategory(Panel body,string caption,string amount,string note,string glyph,int y,int used)
{
Label icon=TextAt(body,glyph,17,y+8);icon.Font=new Font("Segoe MDL2 Assets",18);icon.ForeColor=WindowsBlue;DisplayCaption(body,caption,59,y);DisplayCaption(body,amount,402,y);StorageUsageBar(body,60,y+24,393,5,used);DisplayCaption(body,note,59,y+30,false,0,true);
}
/// <summary>
/// Replaces everything in view with this page. The header carries a back link that calls back and a
/// home button that calls ShowHome on the same view.
/// </summary>
void ShowStorageConfiguration(Panel view,Action back)
{
Clear(view);Panel header=new Panel{Dock=DockStyle.Top,Height=103,BackColor=Color.White};AddQualemexSettingsBack(header,"返回存储",back);Button home=ButtonAt(header,"\uE80F",new Rectangle(7,46,31,32),Color.White,Color.Black,delegate{ShowHome(view);});home.Font=new Font("Segoe MDL2 Assets",16);home.Padding=Padding.Empty;home.AccessibleName="主页";Heading(header,StorageConfiguration,49,45);
QualemexScrollPanel body=new QualemexScrollPanel{Dock=DockStyle.Fill,BackColor=Color.White,Name="storage-config",AutoScrollMinSize=new Size(0,653)};view.Controls.Add(body);view.Controls.Add(header);
DisplayCaption(body,"存储感知",8,3,true);CheckBox storage=DisplayToggle(body,"存储感知","storage",9,42,"关");DisplayCaption(body,"当你的磁盘空间不足时，存储感知将自动运行。我们在上个月清理了 100 MB 空间。",8,74,false,427);
// The frequency picker is enabled only while the storage toggle is on. The enabled state is set
// once from the current toggle state, then kept in step by the handler.
DisplayCaption(body,"运行存储感知",8,120);QualemexDateComboBox frequency=DisplayPick(body,"运行存储感知","storageFrequency",9,145,new[]{"每天","每周","每月","在可用磁盘空间不足时"},"在可用磁盘空间不足时");frequency.Enabled=storage.Checked;storage.CheckedChanged+=delegate{frequency.Enabled=storage.Checked;};
DisplayCaption(body,"临时文件",8,223,true);NoticeCheck(body,"storageTemporary",TemporaryFileCleanup,9,268,true,30);
string[]periods={"从不","1 天","14 天","30 天","60 天"};DisplayCaption(body,"如果回收站中的文件存在超过以下时长，请将其删除:",8,301);DisplayPick(body,"回收站保留时间","storageRecycleAge",9,326,periods,"30 天");
DisplayCaption(body,"如果“下载”文件夹中的文件存在超过以下时长，请将其删除:",8,389);DisplayPick(body,"下载保留时间","storageDownloadAge",9,413,periods,"从不");
DisplayCaption(body,"立即释放空间",8,493,true);DisplayCaption(body,"如果您的空间不足，我们可以尝试使用此页面上的设置清理文件。",8,539);
// The tick and the result text stay hidden until the clean button is pressed. Pressing it shows
// both and calls Set("system","storage","开").
Label tick=TextAt(body,"✓",109,568);Label result=TextAt(body,"完成! 我们释放了 100 MB 的磁盘空间。",8,622);result.ForeColor=Color.Gray;tick.Visible=result.Visible=false;DisplayButton(body,"立即清理",9,562,delegate{tick.Visible=result.Visible=true;Set("system","storage","开");});
Panel help=new Panel{Bounds=new Rectangle(1060,2,220,70),BackColor=Color.White};body.Controls.Add(help);DisplayCaption(help,"有疑问？",0,0);DisplayLink(help,"获取帮助",0,23,null);
}
void ShowTabletSettings(Panel content)
{
// choices are the texts shown in the picker. loginValues and legacyLabels are the values stored
// for the same index in each mode.
Panel body=SystemPreferencesBody(content,"平板模式",350);string[]choices={"使用平板电脑模式","使用桌面模式","根据我的硬件自动调整适当的模式"};
// builtIn is true when the question's environment is "system". In that case the login mode is
// stored through Setting and Set under the label "当我登录时", using legacyLabels. Otherwise it is
// stored under the key "signMode", using loginValues.
string[]loginValues={"使用平板模式","使用桌面模式","使用适合我的硬件的模式"};string[]legacyLabels={"始终使用平板模式","从不使用平板模式","使用适合我的硬件的模式"};bool builtIn=question.environment=="system";
// A stored value that is not found, including a null from ReadQualemexSetting, gives -1 and falls
// back to index 2. For example, a stored "从不使用平板模式" in system mode gives index 1, so the picker
// shows "使用桌面模式".
string current=builtIn?Setting("system","当我登录时",legacyLabels[2]):ReadQualemexSetting("signMode");int selected=Array.IndexOf(builtIn?legacyLabels:loginValues,current);if(selected<0)selected=2;
// The handler writes the value for the new index into whichever store was read above, and the
// return keeps the two stores apart.
DisplayCaption(body,"当我登录时",19,0);QualemexDateComboBox login=new QualemexDateComboBox(true,false){ClosedSelectionHeight=24,Bounds=new Rectangle(20,25,280,33),AccessibleName="当我登录时"};login.Items.AddRange(choices);login.SelectedIndex=selected;login.SelectedIndexChanged+=delegate{if(builtIn){Set("system","当我登录时",legacyLabels[login.SelectedIndex]);return;}SaveQualemexSetting("signMode",loginValues[login.SelectedIndex]);};body.Controls.Add(login);
// The picker returned by DisplayPick is widened to 340 pixels so its longest option fits.
DisplayCaption(body,"当此设备自动开启或关闭平板模式时",19,87);DisplayPick(body,"当此设备自动开启或关闭平板模式时","tabletSwitchPrompt",20,112,new[]{"不询问我，不进行切换","切换前始终询问我","不询问我，始终进行切换"},"切换前始终询问我").Width=340;DisplayCaption(body,"在平板模式下隐藏任务栏上的应用图标",19,174);DisplayToggle(body,"在平板模式下隐藏任务栏上的应用图标","hideApps",20,197,"开");DisplayCaption(body,"在平板模式下自动隐藏任务栏",19,239);DisplayToggle(body,"在平板模式下自动隐藏任务栏","hideTablet",20,262,"关");
Panel right=QualemexSettingsRightPanel(body);DisplayCaption(right,"什么是平板模式？",0,0);DisplayCaption(right,"平板模式可使设备便于触控，而无需借助键盘和鼠标。打开平板模式时，应用会以全屏方式打开，且任务栏和桌面图标会减少。",0,28,false,213,true);AddQualemexSettingsHelp(right,157,251);
}
void ShowMultitaskingSettings(Panel content)
{
Panel body=SystemPreferencesBody(content,"多任务处理",733);TextAt(body,"*其中某些设置已由组织隐藏或管理。",23,0).ForeColor=Color.FromArgb(210,40,27);DisplayCaption(body,"使用多个窗口",23,41,true);DisplayCaption(body,"将窗口拖到屏幕的边缘或角落，他们会自动调整大小以形成完美的并排排列。",23,88,false,395,true);
// labels give each option's accessible name and its Setting label, while details give the visible
// text.
DisplayCaption(body,"贴靠窗口",23,149);CheckBox snap=DisplayToggle(body,"贴靠窗口","snap",24,173,"开");string[]labels={"贴靠时自动调整窗口大小","贴靠时显示可贴靠的内容","贴靠相邻窗口时同时调整大小"};string[]details={"贴靠窗口时自动调整窗口的大小，填满可用空间","将窗口对齐时，显示能够在其旁边对齐的内容","当我调整某个贴靠窗口的大小时，也调整任何相邻贴靠窗口的大小"};CheckBox[]options=new CheckBox[labels.Length];
// update is defined before options is filled but runs only after the loop, once every slot holds a
// CheckBox.
Action update=delegate{foreach(CheckBox option in options)option.Enabled=snap.Checked;};
for(int i=0;i<labels.Length;i++){
// Options are keyed snapOption0 to snapOption2. In the system environment the checked state is
// then overwritten from Setting, and every change is mirrored through Set as "开" or "关".
string name=labels[i];CheckBox option=NoticeCheck(body,"snapOption"+i,details[i],24,211+i*32,true,30);option.AccessibleName=name;option.Width=530;if(question.environment=="system"){option.Checked=Setting("system",name,"开")=="开";option.CheckedChanged+=delegate{Set("system",name,option.Checked?"开":"关");};}
options[i]=option;
}
// The single update call makes the options' enabled state match the snap toggle as the page opens.
snap.CheckedChanged+=delegate{update();};update();
DisplayCaption(body,"时间线",23,351,true);DisplayCaption(body,"在时间线中显示建议",23,397);CheckBox timelineToggle=DisplayToggle(body,"在时间线中显示建议","timeline",24,420,"关");if(question.environment=="system"){timelineToggle.Checked=Setting("system","在时间线中显示建议","关")=="开";timelineToggle.CheckedChanged+=delegate{Set("system","在时间线中显示建议",timelineToggle.Checked?"开":"关");};}
DisplayCaption(body,"虚拟桌面",23,485,true);string[]ids={"desktops","altTab"};string[]desktops={"在任务栏上显示打开的窗口","按 Alt+Tab 显示打开的窗口"};string[]displayed={"在任务栏上，显示打开的窗口","按 Alt+Tab 组合键显示打开的窗口"};
// label serves as both the accessible name and the Setting label, while displayed is the caption
// shown above the picker. In the system environment the selection is loaded from and written back
// through Setting and Set.
for(int i=0;i<desktops.Length;i++){string label=desktops[i];int y=529+i*87;DisplayCaption(body,displayed[i],23,y);QualemexDateComboBox choice=DisplayPick(body,label,ids[i],24,y+25,new[]{"所有桌面","仅限我正在使用的桌面"},"仅限我正在使用的桌面");if(question.environment=="system"){choice.SelectedItem=Setting("system",label,"仅限我正在使用的桌面");choice.SelectedIndexChanged+=delegate{Set("system",label,choice.SelectedItem.ToString());};}}
Panel right=QualemexSettingsRightPanel(body);DisplayCaption(right,"整理桌面工作区",0,0);DisplayCaption(right,"要在打开的应用之间切换，请选择任务栏上的“任务视图”按钮，或者按 Alt + Tab。",0,28,false,213,true);AddQualemexSettingsHelp(right,137,231);
}
/// <summary>
/// The question's step record wins when the environment matches and a step has this label. An empty
/// recorded value falls back to the step's initial, then to initial. Otherwise the value comes from
/// practiceSettings. For example, Setting("region","短日期","yyyy/M/d") in a "system" question reads
/// practiceSettings["region/短日期"], or returns "yyyy/M/d" if that entry is absent.
/// </summary>
string Setting(string environment,string label,string initial)
{
int recordIndex=Array.FindIndex(question.steps,c=>c.label==label);if(question.environment==environment&&recordIndex>=0)return string.IsNullOrEmpty(values[recordIndex])?question.steps[recordIndex].initial??initial:values[recordIndex];string value;
return practiceSettings.TryGetValue(environment+"/"+label,out value)?value:initial;
}
/// <summary>
/// Uses the same routing as Setting. A matching step is written through Record, and anything else
/// goes to practiceSettings under "environment/label", so later Setting calls read it back.
/// </summary>
void Set(string environment,string label,string value)
{
int recordIndex=Array.FindIndex(question.steps,c=>c.label==label);if(question.environment==environment&&recordIndex>=0)Record(recordIndex,value);else practiceSettings[environment+"/"+label]=value;
}
/// <summary>
/// The width is the panel's client width minus 48, but never less than 280. On the protection
/// content panel it is also capped at 590. For example, a client width of 900 gives 852, or 590 on
/// that panel.
/// </summary>
Button Link(Panel panel,string name,int y,Action click){int width=Math.Max(280,panel.ClientSize.Width-48);if(panel.Name=="qualemex-protection-content")width=Math.Min(590,width);return ButtonAt(panel,name,new Rectangle(22,y,width,38),Color.White,WindowsBlue,click);}
/// <summary>
/// Empties the panel, then adds a back link at the top and the title below it.
/// </summary>
void Subpage(Panel panel,string title,Action back){Clear(panel);Link(panel,"←  返回",5,back);Heading(panel,title,24,52);}
/// <summary>
/// A button-style checkbox painted as a switch. The knob moves from x=24 to x=42 and the track
/// fills yellow when the switch is on. With a caption, the detail text is drawn below it when
/// stacked (a 58-pixel-high control) or beside it otherwise. The icon is red while the control is
/// enabled. Without a caption, only the label is drawn. The initial state comes from Setting, and
/// each change is stored through Set.
/// </summary>
CheckBox Switch(Panel panel,string environment,string label,int y,string caption=null,string detail=null,string icon=null,bool stacked=false,string initial="关")
{CheckBox check=new CheckBox{AutoSize=false,Bounds=new Rectangle(24,y,420,stacked?58:42),Text=label,AccessibleName=label,Appearance=Appearance.Button,FlatStyle=FlatStyle.Flat,BackColor=Color.White,Checked=Setting(environment,label,initial)=="开"};check.FlatAppearance.BorderSize=0;check.Paint+=delegate(object sender,PaintEventArgs e){bool on=check.Checked;e.Graphics.SmoothingMode=SmoothingMode.AntiAlias;Rectangle track=new Rectangle(21,11,38,21),knob=new Rectangle(on?42:24,14,15,15);using(GraphicsPath path=Rounded(track))using(SolidBrush fill=new SolidBrush(on?Color.FromArgb(253,220,35):Color.White))e.Graphics.FillPath(fill,path);using(Pen ring=new Pen(on?Color.FromArgb(253,220,35):Color.Black,2))e.Graphics.DrawEllipse(ring,knob);using(Font bold=new Font(Font.FontFamily,12,FontStyle.Bold))using(Font small=new Font(Font.FontFamily,10.5f))if(!string.IsNullOrEmpty(caption)){TextRenderer.DrawText(e.Graphics,caption,bold,new Point(65,4),Color.Black);if(!string.IsNullOrEmpty(icon)){Rectangle glyphBox=new Rectangle(310,3,22,22);e.Graphics.InterpolationMode=InterpolationMode.HighQualityBicubic;using(Font glyph=new Font("Segoe MDL2 Assets",16))TextRenderer.DrawText(e.Graphics,icon,glyph,glyphBox,check.Enabled?Color.FromArgb(210,40,27):Color.Gray);}if(stacked)TextRenderer.DrawText(e.Graphics,detail,small,new Rectangle(65,28,360,28),Color.FromArgb(118,80,80,80),TextFormatFlags.WordBreak);else TextRenderer.DrawText(e.Graphics,detail,small,new Rectangle(65,22,210,20),Color.FromArgb(100,80,80,80),TextFormatFlags.WordBreak);}else TextRenderer.DrawText(e.Graphics,check.Text,bold,new Rectangle(65,0,360,42),Color.Black);};check.CheckedChanged+=delegate{Set(environment,label,check.Checked?"开":"关");};panel.Controls.Add(check);return check;}
static GraphicsPath Rounded(Rectangle bounds)
{
// Two half-circle arcs with a diameter equal to the height make a stadium shape: the left arc
// starts at 90° and sweeps 180°, and the right arc starts at 270° and sweeps 180°. CloseFigure
// joins them with straight edges.
GraphicsPath path=new GraphicsPath();path.AddArc(bounds.X,bounds.Y,bounds.Height,bounds.Height,90,180);path.AddArc(bounds.Right-bounds.Height,bounds.Y,bounds.Height,bounds.Height,270,180);path.CloseFigure();return path;
}
void ShowTaskbar(Panel panel)
{
// The 72-pixel top padding keeps room above the scroll panel. BringToFront puts the scroll panel
// at the front of the z-order, so it docks after other docked children and fills the space left
// over. Turning off AutoScroll on the outer panel leaves scrolling to the inner panel.
Panel host=(Panel)panel.Parent;QualemexScrollPanel scroll=new QualemexScrollPanel{Dock=DockStyle.Fill,BackColor=Color.White};panel.Padding=new Padding(0,72,0,0);panel.Controls.Add(scroll);scroll.BringToFront();panel.AutoScroll=false;
// Single throws unless exactly one page in "qualemex-wallpaper" has the title "任务栏".
QualemexSettingPage page=QualemexSettings.Pages("qualemex-wallpaper").Single(item=>item.title=="任务栏");
ShowPersonalizationTaskbar(scroll,page,TaskbarIconPageOpener(host),true);
}
void ShowSecurity(Panel panel)
{
// The three actions are declared as null first so the lambdas can refer to each other. The
// subpages' back action is overview, which is assigned after them.
Action overview=null;Action showVirusProtection=null;Action showAppControl=null;
// overview clears the panel and rebuilds this page by calling ShowSecurity again.
showVirusProtection=delegate{Subpage(panel,"病毒和威胁防护",overview);};showAppControl=delegate{Subpage(panel,"应用和浏览器控制",overview);};overview=delegate{Clear(panel);ShowSecurity(panel);};
TextAt(panel,"查看和管理模拟设备的安全性和运行状况。",24,83);ButtonAt(panel,"打开 Windows 安全中心",new Rectangle(24,120,228,38),SystemColors.Control,Color.Black,overview);
// The virus protection link is added only when question.wz2026 is set. y then moves down 48 pixels
// so the app control link goes below it.
Heading(panel,"保护区域",24,189);int y=240;if(question.wz2026){Link(panel,"病毒和威胁防护",y,delegate{showVirusProtection();});y+=48;}
Link(panel,"应用和浏览器控制",y,showAppControl);
}
void ShowRegion(Panel panel)
{
// The back action rebuilds the "区域" view of the "时间和语言" group in the parent panel.
Subpage(panel,"更改数据格式",delegate{ShowGroup((Panel)panel.Parent,"时间和语言","区域");});
// In each section, element 0 is the label and the rest are the format choices. The first choice,
// section[1], is the default.
string[][] sections={new[]{"短日期","yyyy/M/d","yyyy-MM-dd","yy/M/d"},new[]{"长日期","yyyy年M月d日 dddd","yyyy年M月d日"},new[]{"短时间","H:mm","HH:mm"},new[]{"长时间","H:mm:ss","HH:mm:ss"}};
// Rows are 72 pixels apart. Each picker's value is stored under environment "region" with its
// label.
for(int row=0;row<sections.Length;row++){string[] section=sections[row];string label=section[0];TextAt(panel,label,24,112+row*72);ComboBox box=new ComboBox{AccessibleName=label,Bounds=new Rectangle(24,139+row*72,290,30),DropDownStyle=ComboBoxStyle.DropDownList};box.Items.AddRange(section.Skip(1).ToArray());box.SelectedItem=Setting("region",label,section[1]);box.SelectedIndexChanged+=delegate{Set("region",label,box.SelectedItem.ToString());};panel.Controls.Add(box);}
}
void ShowLegacyAdapterConnections(Panel panel,Action back)
{
// When the competency is "selection", the system environment checks only the IPv6 box, and other
// environments check every CheckBox on the panel. Setting Checked in code fires the save handler.
// Changing the connection method rebuilds the fields through WanFields, which reads "wanMethod"
// and so relies on the new value already being saved there.
Action showConnections=null;showConnections=delegate{Clear(panel);Subpage(panel,"WAN 微型端口",back);DisplayCaption(panel,"已选中的项目:",26,120,false,0,true);CheckBox ipv6Check=DisplayCheck(panel,"\uE7B3  Internet(TCP/IPv6)","wanIPv6",25,143,true,true,"一种传输控制协议/Internet协议版本6提供了在支持多个节点的可路由的网络架构内传输数据的方法。该版本提供不可共享的、基于软件的WAN，用于从一个公司的IP微型端口连接到另一个公司的IP微型端口。",null,'\uE7B3');if(question.competency=="selection"){if(question.environment=="system")ipv6Check.Checked=true;else{foreach(Control child in panel.Controls)if(child is CheckBox)((CheckBox)child).Checked=true;}}QualemexDateComboBox choice=DisplayPick(panel,"连接方式","wanMethod",25,221,new[]{"使用 PPPoE 的低速 Internet","使用 L2TP/IPSec 的 VPN","使用 PPTP 的 VPN","通过 Wi-Fi 连接的 LEAP Internet"},"使用 PPPoE 的低速 Internet");WanFields(panel);choice.SelectedIndexChanged+=delegate{WanFields(panel);};};
showConnections();
}
/// <summary>
/// The state comes from key (initial when nothing is stored) and each change is saved there as "开" or
/// "关". The glyph is left out of the accessible name.
/// </summary>
CheckBox DisplayCheck(Panel panel,string text,string key,int x,int y,bool initial,bool enabled,string description,Action<bool> changed,char glyph)
{
CheckBox check=new CheckBox{Text=text,AccessibleName=text.Replace(glyph.ToString(),"").Trim(),Bounds=new Rectangle(x,y,440,26),Enabled=enabled,Checked=(ReadQualemexSetting(key)??(initial?"开":"关"))=="开"};
// changed is optional and receives the new state after it is saved. The description goes 20 pixels
// to the right of and 26 pixels below the box.
check.CheckedChanged+=delegate{SaveQualemexSetting(key,check.Checked?"开":"关");if(changed!=null)changed(check.Checked);};panel.Controls.Add(check);DisplayCaption(panel,description,x+20,y+26,false,560,true);return check;
}
/// <summary>
/// Rebuilds the fields below the wanMethod picker for the stored method: the VPN methods ask for a
/// server (L2TP/IPSec also for a pre-shared key), and every method for a user name and password.
/// </summary>
void WanFields(Panel panel)
{
// Fields from the previous build are found by their "wan" tag. ToArray takes a snapshot first,
// because disposing a control removes it from panel.Controls while the loop is still running.
foreach(Control old in panel.Controls.Cast<Control>().Where(child=>"wan".Equals(child.Tag)).ToArray())old.Dispose();
// "VPN" matches both the L2TP/IPSec and the PPTP methods, and only L2TP adds the key field. L2TP
// therefore gets four fields (server, key, user, password), while PPPoE gets just user and
// password.
string method=ReadQualemexSetting("wanMethod")??"使用 PPPoE 的低速 Internet";List<string[]> fields=new List<string[]>();if(method.Contains("VPN"))fields.Add(new[]{"wanServer","服务器名称或地址"});if(method.Contains("L2TP"))fields.Add(new[]{"wanKey","预共享密钥"});fields.Add(new[]{"wanUser","用户名"});fields.Add(new[]{"wanPassword","密码"});
// Fields are 56 pixels apart from y=270, so four fields start at 270, 326, 382 and 438. Each label
// and box is tagged "wan" so the next rebuild removes it. The password box masks its text, and
// text is trimmed before it is saved.
for(int i=0;i<fields.Count;i++){string key=fields[i][0];int y=270+i*56;TextAt(panel,fields[i][1],25,y).Tag="wan";TextBox box=new TextBox{Bounds=new Rectangle(26,y+22,280,26),AccessibleName=fields[i][1],Text=ReadQualemexSetting(key)??"",UseSystemPasswordChar=key=="wanPassword",Tag="wan"};box.TextChanged+=delegate{SaveQualemexSetting(key,box.Text.Trim());};panel.Controls.Add(box);}
}
}
