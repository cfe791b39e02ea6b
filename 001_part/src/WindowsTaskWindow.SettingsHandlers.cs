/*
 * Small handler classes that each hold references to the settings window and a few controls, and
 * expose methods used as event handlers or callbacks for a simulated Windows settings interface.
 * Control changes flow through binding objects into window storage such as practiceSettings,
 * SaveDisplayValue or SaveDeviceSetting. Navigation objects route link clicks back to window
 * methods like ShowGroup and ShowSystemSettings. SystemSettingsView.ShowPage chooses a page
 * renderer from a title and creates a PageState, so every callback it hands out keeps the titles
 * from that call. Holder classes carry mutable values between a dialog's callbacks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

internal sealed partial class WindowsTaskWindow : Form {
private sealed partial class PreferencesSaver{
/// <summary>
/// The JSON file is written first when the wz2026 flag is set, and SaveSettings runs only if the
/// owner is dirty. An IOException or UnauthorizedAccessException from either step cancels the close
/// and shows the message, so the window stays open. A failed JSON write also skips SaveSettings.
/// Any other exception type is not caught here.
/// </summary>
public void OnFormClosing(object sender,FormClosingEventArgs args){
try{
if(context.question.wz2026)File.WriteAllText(preferences,context.json.Serialize(context.owner.practiceSettings));
if(context.owner.dirty)context.owner.SaveSettings();
}catch(IOException error){args.Cancel=true;MessageBox.Show(context.owner,error.Message,"保存设置");}
catch(UnauthorizedAccessException error){args.Cancel=true;MessageBox.Show(context.owner,error.Message,"保存设置");}
}}

/// <summary>
/// Shared navigation state: view is the host panel, while category and current name the group and
/// section that the link callbacks below reopen.
/// </summary>
private sealed class SettingsNavigation{
public Panel content;public string current;public WindowsTaskWindow window;public Panel view;public string category;
public void ShowHome(){window.ShowHome(view);}
public void ShowGroupTitle(string title)=>window.ShowGroup(view,category,title);
public void OnRegionLinkClicked(object sender,LinkLabelLinkClickedEventArgs args){window.ShowGroup(view,category,"区域");}
public void OpenTyping(){window.OpenTypingFromLanguage(view,ShowCurrentGroup);}
public void ShowGroupItem(string item)=>window.ShowGroup(view,category,item);
/// <summary>
/// Reads only the first element as the section title, so an empty array throws
/// IndexOutOfRangeException. IsCurrent below behaves the same way.
/// </summary>
public bool IsCurrentSection(string[] section)=>section[0]==current;
public void ShowRegion(){window.ShowRegion(content);}
public bool IsCurrent(string[] section)=>section[0]==current;
/// <summary>
/// Handed to OpenTyping as its return callback, so leaving the typing page reopens the section
/// named by current.
/// </summary>
public void ShowCurrentGroup(){window.ShowGroup(view,category,current);}
}

private sealed class GroupItemLink{
public SettingsNavigation navigation;public string item;
public void Open(){navigation.window.ShowGroup(navigation.view,navigation.category,item);}
}

private sealed class RegionLinkLayout{
public SettingsNavigation navigation;public LinkLabel regionLink;public Action position;
/// <summary>
/// Chooses between two layouts by content width. A width of 800 places the link at (578,100) near
/// the right edge. A width of 500 drops it to (24,298).
/// </summary>
public void Position(){regionLink.Location=navigation.content.ClientSize.Width>=585?new Point(navigation.content.ClientSize.Width-222,100):new Point(24,298);}
/// <summary>
/// Calls the position delegate, not Position directly, so whatever action was assigned decides the
/// layout on resize.
/// </summary>
public void OnResize(object sender,EventArgs args){position();}
}

private sealed class LockScreenLinks{
public SettingsNavigation navigation;public Action<string> navigate;
/// <summary>
/// The back action given to the power page navigates to the lock-screen section, and the link is
/// labelled to return there.
/// </summary>
public void ShowPowerAndSleep(){navigation.window.ShowSystemSettings(navigation.view,"电源和睡眠",()=>navigate("锁屏界面"),"返回锁屏界面");}
public void OpenTheme(){navigate("主题");}
public void OpenLockScreen(){navigate("锁屏界面");}
}

private sealed class StartFolderLinks{
public LockScreenLinks links;public SettingsNavigation navigation;public string[] folders;
/// <summary>
/// The first callback returns to the Start section and the second goes to the home view.
/// </summary>
public void ShowStartFolders(){navigation.window.ShowPersonalizationStartFolders(navigation.view,folders,()=>links.navigate("开始"),ShowHome);}
public void OpenStart(){links.navigate("开始");}
public void ShowHome(){navigation.window.ShowHome(navigation.view);}
}

private sealed class ComboSettingBinding{
public string key;public ComboBox control;public WindowsTaskWindow window;
/// <summary>
/// Overwrites the value under key on every keystroke or selection change, so the dictionary always
/// holds the combo's latest text.
/// </summary>
public void OnTextChanged(object sender,EventArgs args){window.practiceSettings[key]=control.Text;}
}

private sealed class ActionHandler{
public Action action;
public void OnEvent(object sender,EventArgs args){action();}
}

private sealed class PointerSettingsView{
public QualemexDateComboBox schemes;public Panel preview;public ListBox pointers;public string[] roles;public Cursor[] icons;public CheckBox shadow;public TabPage page;
public void DrawPointerItem(object sender,DrawItemEventArgs e){
// DrawItem can fire with index -1, for example when the list is empty, so nothing is drawn then.
if(e.Index<0)return;
using(SolidBrush brush=new SolidBrush((e.State&DrawItemState.Selected)!=0?Color.FromArgb(224,224,224):Color.White))e.Graphics.FillRectangle(brush,e.Bounds);
// The text rectangle stops 55 pixels short of the right edge to leave room for the 30-pixel icon
// drawn 44 pixels from that edge.
TextRenderer.DrawText(e.Graphics,roles[e.Index],page.Font,new Rectangle(e.Bounds.Left+8,e.Bounds.Top,e.Bounds.Width-55,e.Bounds.Height),Color.Black,TextFormatFlags.VerticalCenter|TextFormatFlags.NoPadding);
Rectangle icon=new Rectangle(e.Bounds.Right-44,e.Bounds.Top+(e.Bounds.Height-30)/2,30,30);
// Only the first six rows try a custom symbol (52 plus the index, so row 2 uses 54). Later rows,
// or any row whose symbol fails to draw, fall back to the cursor in icons.
if(e.Index>=6||!DrawQualemexSettingsSymbol(e.Graphics,52+e.Index,icon))icons[e.Index].Draw(e.Graphics,icon);
}
public void PaintPreview(object sender,PaintEventArgs e){
// With no selection SelectedIndex is -1, which is clamped to the first pointer.
int index=Math.Max(0,pointers.SelectedIndex);
// The scheme name picks the preview size: a name containing 特大 gives 37 pixels, one containing (大)
// gives 30, and any other gives 24. The extra-large check runs first.
int size=schemes.Text.Contains("特大")?37:schemes.Text.Contains("(大)")?30:24;
Rectangle bounds=new Rectangle((preview.ClientSize.Width-size)/2,(preview.ClientSize.Height-size)/2,size,size);
if(index>=6||!DrawQualemexSettingsSymbol(e.Graphics,52+index,bounds))icons[index].DrawStretched(e.Graphics,bounds);
}
public void OnSchemeChanged(object sender,EventArgs args){preview.Invalidate();}
public void OnShadowChanged(object sender,EventArgs args){preview.Invalidate();pointers.Invalidate();}
/// <summary>
/// Restores the default scheme and turns the shadow off, then repaints the preview and the list so
/// both reflect the reset.
/// </summary>
public void ResetDefaults(object sender,EventArgs args){
schemes.SelectedItem="Windows 默认(系统方案)";
shadow.Checked=false;
preview.Invalidate();
pointers.Invalidate();
}
public void SavePreferences(Dictionary<string,string> preferences){
preferences["mousePointerScheme"]=schemes.Text;
// The shadow is stored as the text 开 or 关 rather than a boolean.
preferences["mousePointerShadow"]=shadow.Checked?"开":"关";
}
}

private sealed class DoubleClickTest{
public Stopwatch timer;public long previous;public bool open;public Button sample;public TrackBar speed;
/// <summary>
/// previous holds the time of the first click of a possible pair, with -1 meaning no click is
/// pending.
/// </summary>
public void OnSampleClick(){
long now=timer.ElapsedMilliseconds;
// The allowed gap shrinks as speed rises: at speed 5 it is 900-350 = 550 ms. A second click within
// the gap toggles the folder. Otherwise this click becomes the new first click.
if(previous>=0L&&now-previous<=900-speed.Value*70){
open=!open;
sample.AccessibleDescription=open?"文件夹已打开":"文件夹已关闭";
sample.Invalidate();
// Clearing previous means a third quick click starts a new pair instead of toggling again.
previous=-1L;
}else previous=now;
}
public void PaintSample(object sender,PaintEventArgs e){
// A closed folder uses symbol 51, and an open one draws a glyph from the Segoe MDL2 Assets font in
// goldenrod.
if(!open)DrawQualemexSettingsSymbol(e.Graphics,51,sample.ClientRectangle);
else using(Font font=new Font("Segoe MDL2 Assets",27f))TextRenderer.DrawText(e.Graphics,"\uE838",font,sample.ClientRectangle,Color.Goldenrod,TextFormatFlags.HorizontalCenter|TextFormatFlags.VerticalCenter);
}
public void ResetClick(object sender,EventArgs args){previous=-1L;}
}

/// <summary>
/// One-field holders let several callbacks share a value or a dialog reference that is set after
/// the callbacks are created.
/// </summary>
private sealed class HoldDelay{public int delay;}

private sealed class DialogHolder{public Form dialog;}

private sealed class HoldDelayConfirm{
public DialogHolder dialogHolder;public HoldDelay delayHolder;public TrackBar hold;
/// <summary>
/// The slider value is stored before DialogResult is set, because setting DialogResult on a modal
/// dialog closes it.
/// </summary>
public void Confirm(){
delayHolder.delay=hold.Value;
dialogHolder.dialog.DialogResult=DialogResult.OK;
}
}

private sealed class MouseWheelTab{
public RadioButton byLines;public NumericUpDown lines;public NumericUpDown characters;public WindowsTaskWindow window;
/// <summary>
/// The line-count box is editable only while scrolling by lines is selected.
/// </summary>
public void OnModeChanged(object sender,EventArgs args){lines.Enabled=byLines.Checked;}
public void Save(){
// Saves the wheel mode as text plus both numeric values, even when the line-count box is disabled.
window.SaveDeviceSetting("wheel",byLines.Checked?"一次多行":"一次一个屏幕");
window.SaveDeviceSetting("lines",lines.Value.ToString());
window.SaveDeviceSetting("mouseWheelCharacters",characters.Value.ToString());
}
}

private sealed class ThemeReset{
public Control child;
/// <summary>
/// Runs on HandleCreated because SetWindowTheme needs a real window handle. It passes empty strings
/// for both theme arguments.
/// </summary>
public void OnHandleCreated(object sender,EventArgs args){SetWindowTheme(child.Handle,"","");}
}

private sealed class SystemSettingsView{
public bool imported;public Dictionary<string,QualemexSettingPage> definitions;public QualemexScrollPanel navigation;public QualemexScrollPanel content;public TextBox search;public List<Button> buttons;public Action<string,string> open;public WindowsTaskWindow window;public Panel view;public Action back;
/// <summary>
/// Imported views return to the settings launcher and all others return home.
/// </summary>
public void GoBack(){if(imported)window.ShowQualemexSettingsLauncher(view,true);else window.ShowHome(view);}
public void OnSearchCue(object sender,EventArgs args){PracticeMailbox.Cue(search,"查找设置",true);}
public void ShowPage(string title,string parent){
PageState state=new PageState{settings=this,parent=parent};
// Two alias titles are mapped to their canonical page names. Active is the parent when one is
// given, so a subpage keeps its parent's navigation button highlighted.
state.canonical=title=="通知"?"通知和操作":title=="平板电脑"?"平板模式":title;
state.active=state.parent??state.canonical;
foreach(Button button in buttons)button.BackColor=(string)button.Tag==state.active?Color.FromArgb(204,204,204):navigation.BackColor;
// The scroll position is reset before clearing, so the new page starts at the top.
content.AutoScrollPosition=Point.Empty;
Clear(content);
content.AutoScrollMinSize=Size.Empty;
// The display renderer is skipped during the task-scheduler exercise, or when the question has
// four or more steps and its first step is 分辨率. In those cases the generic fallback below runs
// instead.
if(state.canonical=="显示"&&window.exercisePage!="任务计划程序"&&(window.question.steps.Length<4||window.question.steps[0].label!="分辨率"))window.ShowDisplaySettings(content,view,state.ShowDisplay);
else if(state.canonical=="声音")window.ShowSoundSettings(content,view,state.ShowSound);
else if(state.canonical=="通知和操作")window.ShowNotificationSettings(content,view,state.ShowCanonical,state.OpenFocusAssist);
else if(state.canonical=="专注助手")window.ShowFocusSettings(content);
else if(state.canonical=="电源和睡眠"&&(back!=null||imported||window.exercisePage!=state.canonical))window.ShowPowerSettings(content);
else if(state.canonical=="存储")window.ShowStorageSettings(content,view,state.ShowStorage);
else if(state.canonical=="平板模式")window.ShowTabletSettings(content);
else if(state.canonical=="多任务处理")window.ShowMultitaskingSettings(content);
else if(state.canonical=="投影到此电脑")window.ShowProjectionSettings(content,state.OpenAbout);
else if(state.canonical=="远程桌面")window.ShowRemoteDesktopSettings(content,view,state.ShowRemoteDesktop);
else if(state.canonical=="关于")window.ShowAboutSettings(content,state.ShowSecurityCenter);
else if(state.canonical=="体验共享")window.ShowSharedExperienceSettings(content);
else if(state.canonical=="剪贴板")window.ShowClipboardSettings(content);
else{
Heading(content,state.canonical,20,19);
// Reverses the alias mapping, so the exercise and practice lookups use the older titles.
state.legacy=state.canonical=="平板模式"?"平板电脑":state.canonical=="通知和操作"?"通知":state.canonical;
if(!imported){
if(state.canonical=="显示"&&window.exercisePage=="任务计划程序")ButtonAt(content,"任务计划程序",new Rectangle(20,76,180,35),Color.White,WindowsBlue,state.OpenTaskScheduler);
// With the wz2026 flag, a reference page that succeeds replaces the rest of this page.
if(window.question.wz2026&&window.ReferencePage(content,"系统",state.legacy))return;
if(window.exerciseGroup=="系统"&&window.exercisePage==state.legacy){window.ShowExercise(content);return;}
// The first section in the 系统 pages whose title equals the legacy name is shown as a practice
// page.
string[] section=Pages["系统"].FirstOrDefault(state.MatchesLegacy);
if(section!=null){window.ShowPracticeSettings(content,"系统",section);return;}
}
QualemexSettingPage definition;
// Titles without a definition keep only the heading. The tablet page is looked up under its legacy
// key.
if(!definitions.TryGetValue(state.canonical=="平板模式"?"平板电脑":state.canonical,out definition))return;
// The panel is at least 650 pixels wide, so the 640-pixel flow fits even in narrow content.
Panel panel=new Panel{Location=new Point(0,80),Width=Math.Max(650,content.ClientSize.Width),AutoSize=true};
content.Controls.Add(panel);
if(state.canonical=="显示")window.ShowQualemexDisplayNotes(panel);
FlowLayoutPanel flow=QualemexSettings.ControlsFor(definition,640,window.ReadQualemexSetting,window.SaveQualemexSettings,state.OpenActive,null,false,false,false);
flow.Padding=new Padding(0,6,14,12);
flow.Location=new Point(20,0);
panel.Controls.Add(flow);
// Subpages get a return link that reopens their parent.
if(state.parent!=null)AddSettingsLink(flow,"返回"+state.parent,state.OpenParent);
// A definition with null links is treated as having none.
foreach(string destination in definition.links??new string[0]){
PageLink link=new PageLink{state=state,settings=this,destination=destination};
AddSettingsLink(flow,"打开"+link.destination,link.Open);
}
}
}
public void OnNavigationResize(object sender,EventArgs args){foreach(Button button in buttons)button.Width=navigation.ClientSize.Width;}

internal sealed class PageState{
public SystemSettingsView settings;public string canonical;public string active;public string legacy;public string parent;
public void ShowDisplay(){settings.window.ShowSystemSettings(settings.view,"显示",null,"返回锁屏界面");}
public void ShowSound(){settings.window.ShowSystemSettings(settings.view,"声音",null,"返回锁屏界面");}
public void ShowCanonical(){settings.window.ShowSystemSettings(settings.view,canonical,null,"返回锁屏界面");}
public void OpenFocusAssist(){settings.open("专注助手",null);}
public void ShowStorage(){settings.window.ShowSystemSettings(settings.view,"存储",null,"返回锁屏界面");}
public void OpenAbout(){
settings.open("关于",null);
// Scrolls the last navigation button into view, so the list of buttons must not be empty.
settings.navigation.ScrollControlIntoView(settings.buttons[settings.buttons.Count-1]);
}
public void ShowRemoteDesktop(){settings.window.ShowSystemSettings(settings.view,"远程桌面",null,"返回锁屏界面");}
public void ShowSecurityCenter(){settings.window.ShowQualemexUpdateLauncher(settings.view,"Windows 安全中心");}
public void OpenTaskScheduler(){settings.open("任务计划程序",null);}
public bool MatchesLegacy(string[] section)=>section[0]==legacy;
public void OpenActive(){settings.open(active,null);}
public void OpenParent(){settings.open(parent,null);}
}

internal sealed class PageLink{
public PageState state;public SystemSettingsView settings;public string destination;
/// <summary>
/// Passes the current active title as the parent, so the target page shows a return link and keeps
/// the same button highlighted.
/// </summary>
public void Open(){settings.open(destination,state.active);}
}
}

private sealed class NavigationButton{
public SystemSettingsView settings;public string title;public Button button;
public void Open(){settings.open(title,null);}
public void PaintIndicator(object sender,PaintEventArgs e){
// The indicator bar appears only on the highlighted button, which ShowPage marks by giving it a
// different back color.
if(button.BackColor==settings.navigation.BackColor)return;
using(SolidBrush brush=new SolidBrush(WindowsBlue))e.Graphics.FillRectangle(brush,0,12,4,22);
}
}

private sealed class DisplayComboBinding{
public QualemexDateComboBox combo;public WindowsTaskWindow window;public string key;
public void OnChanged(object sender,EventArgs args){window.SaveDisplayValue(key,combo.Text);}
}

private sealed class DisplayToggleBinding{
public NetworkToggle toggle;public WindowsTaskWindow window;public string key;public Action<bool> changed;
public void OnChanged(object sender,EventArgs args){
window.SaveDisplayValue(key,toggle.Checked?"开":"关");
// The value is saved before the optional callback runs, and a null callback is skipped.
if(changed!=null)changed(toggle.Checked);
}
}

private sealed class DisplaySubpages{
public Action<string> open;public WindowsTaskWindow window;public Panel view;public Action returnToSystem;
public void ShowSubpage(string name)=>window.ShowDisplaySubpage(view,name,returnToSystem);
public void OpenNightLight(){open("夜间模式设置");}
public void OpenHdColor(){open("Windows HD Color 设置");}
public void OpenAdvancedScaling(){open("高级缩放设置");}
public void OpenAdvancedDisplay(){open("高级显示设置");}
public void OpenGraphics(){open("图形设置");}
}

private sealed class DisplaySubpage{
public WindowsTaskWindow window;public Panel view;public string name;public Action back;
/// <summary>
/// Only a confirmed selection saves the path, then the subpage is rebuilt so the new path is shown.
/// </summary>
public void BrowseApp(){
using(OpenFileDialog dialog=new OpenFileDialog{Title="选择应用",Filter="应用程序 (*.exe)|*.exe|所有文件 (*.*)|*.*"}){
if(dialog.ShowDialog(window)==DialogResult.OK){
window.SaveDisplayValue("graphicsPath",dialog.FileName);
window.ShowDisplaySubpage(view,name,back);
}
}
}
}

private sealed class ScaleInput{
public DisplaySubpage subpage;public TextBox scale;
public void Apply(){
int value;
// Only whole numbers from 100 through 500 are saved, so 150 is stored while 50 or abc is ignored
// without a message.
if(int.TryParse(scale.Text,out value)&&value>=100&&value<=500)subpage.window.SaveDisplayValue("scale",value.ToString());
}
}

private sealed class PreviewCleanup{
public DisplaySubpage subpage;public PictureBox preview;
/// <summary>
/// Disposes the preview image along with the picture box, so its image resources are released.
/// </summary>
public void OnDisposed(object sender,EventArgs args){if(preview.Image!=null)preview.Image.Dispose();}
}

private sealed class NightLightSettings{
public bool enabled;public Button immediate;public Label value;public DisplayStrengthSlider slider;public Panel schedule;public WindowsTaskWindow window;
/// <summary>
/// Flips the stored state and saves it. The button text then offers the opposite action, so
/// enabling it shows 立即禁用.
/// </summary>
public void Toggle(){
enabled=!enabled;
window.SaveDisplayValue("night",enabled?"开":"关");
immediate.Text=enabled?"立即禁用":"立即启用";
}
public void OnStrengthChanged(object sender,EventArgs args){
value.Text=slider.Value.ToString();
window.SaveDisplayValue("nightStrength",slider.Value.ToString());
}
public void ShowSchedule(bool on)=>schedule.Visible=on;
}

private sealed class DialogState{
public bool created;public WindowsTaskWindow window;
}

private sealed class DialogFrame{
public DialogState state;public Form dialog;
/// <summary>
/// The rectangle is inset by one pixel so its right and bottom edges fall inside the client area.
/// </summary>
public void PaintBorder(object sender,PaintEventArgs e){e.Graphics.DrawRectangle(SystemPens.ControlDark,0,0,dialog.ClientSize.Width-1,dialog.ClientSize.Height-1);}
public void CloseDialog(){dialog.Close();}
public void CancelDialog(){dialog.Close();}
}

private sealed partial class WirelessSignIn{
public DialogFrame frame;public DialogState state;public Panel footer;public Button cancel;public Panel area;
public string user;public string password;public string connection;
public bool remembered;public bool reveal;public bool extraOptions;public bool shared;
public Button connect;public Action<int> show;
/// <summary>
/// Draws a one-pixel separator along the footer's top edge.
/// </summary>
public void PaintFooterLine(object sender,PaintEventArgs e){e.Graphics.DrawLine(SystemPens.ControlLight,0,0,footer.Width,0);}
}
}
