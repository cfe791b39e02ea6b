/*
 * Builds WinForms settings pages from a JSON catalog of page and field definitions read next to
 * the executable. ControlsFor turns one page into a panel with a row per field. Each row holds a
 * label, an input chosen by the field's kind, key and page flags, and an error label. Every input
 * reports edits through one change routine, which records a draft value, updates the enabled and
 * visible state of fields that depend on other fields, and shows a validation message. On pages
 * without a save caption each valid edit is committed at once; otherwise the save button checks
 * and commits only the edited, enabled fields before closing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;

internal static class QualemexSettings
{
  /// <summary>
  /// The catalog file is read and parsed on first access only; later calls reuse the same
  /// dictionary, keyed by environment name.
  /// </summary>
  static readonly Lazy<Dictionary<string, QualemexSettingPage[]>> Catalog=new Lazy<Dictionary<string, QualemexSettingPage[]>>(()=>new JavaScriptSerializer().Deserialize<Dictionary<string, QualemexSettingPage[]>>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "万维设置页.json"))));
  /// <summary>
  /// The first seven characters of the environment string are dropped before lookup, so the string
  /// must be longer than that and the remainder must be a catalog key, or this throws.
  /// </summary>
  internal static QualemexSettingPage[] Pages(string environment){return Catalog.Value[environment.Substring(7)];}
  internal static FlowLayoutPanel ControlsFor(QualemexSettingPage page,int width,Func<string,string> read,Action<IDictionary<string,string>> commit,Action close,Control footer=null,bool network=false,bool vpn=false,bool edge=false)
  {
    FlowLayoutPanel form=new FlowLayoutPanel(){Width=width,AutoSize=true,AutoSizeMode=AutoSizeMode.GrowAndShrink,BackColor=Color.White,FlowDirection=FlowDirection.TopDown,WrapContents=false,Padding=new Padding(14,6,14,12)};
    if(vpn){form.BackColor=Color.FromArgb(0,101,173);form.ForeColor=Color.White;}
    bool ip=network&&page.title=="编辑 IP 设置";
    bool display=page.group=="系统"&&page.title=="显示";
    // The preferred width is reduced if needed so the input fits: for a 400-pixel form with no
    // display or VPN flag, Math.Min(410, 355) gives 355.
    int controlWidth=Math.Min(display?280:vpn?320:410,width-45);
    // The draft holds the value each field currently shows, and edited holds the keys the user has
    // changed. These four collections and the rows are keyed by field key, so a duplicate key
    // throws while the form is built.
    Dictionary<string,string> draft=new Dictionary<string,string>(StringComparer.Ordinal);
    Dictionary<string,Control> rows=new Dictionary<string,Control>(StringComparer.Ordinal);
    Dictionary<string,Label> errors=new Dictionary<string,Label>(StringComparer.Ordinal);
    HashSet<string> edited=new HashSet<string>();
    Dictionary<string,QualemexSettingField> definitions=page.fields.ToDictionary(f=>f.key);
    TextBox password=null;
    Func<string,string> value=null;
    Func<QualemexSettingField,bool> enabled=null;
    // Gated rows are disabled and, on the IP page, also hidden. A password box shows its text only
    // while the dialReveal field reads 开.
    Action dependencies=()=>{
      foreach(QualemexSettingField field in page.fields) {rows[field.key].Enabled=enabled(field);if(ip&&field.gateKey!=null)rows[field.key].Visible=enabled(field);}
      if(password!=null&&definitions.ContainsKey("dialReveal"))password.UseSystemPasswordChar=value("dialReveal")!="开";
    };
    // Each input calls this on every edit. The error text is cleared when the value passes
    // Allowed; otherwise the number-range message is shown for number fields and the IPv4 message
    // for all other kinds.
    Action<QualemexSettingField,string> change=(field,entered)=>{
      draft[field.key]=entered;edited.Add(field.key);
      dependencies();
      if(page.save==null&&Allowed(field,entered))commit(new Dictionary<string,string>(){{field.key,entered}});
      errors[field.key].Text=Allowed(field,entered)?"":field.kind=="number"?"请输入 "+field.min+" 至 "+field.max+" 之间的整数。":"请输入四段十进制 IPv4 地址，每段为 0 至 255。";
    };
    // A value is looked up in the draft first, then in stored settings, then in the field's
    // initial value, and falls back to the empty string.
    Func<string,string> current=key=>{
      string chosen;
      if(draft.TryGetValue(key,out chosen))return chosen;
      string saved=read(key);
      return saved??(definitions.TryGetValue(key,out QualemexSettingField field)?field.initial:null)??"";
    };
    value=current;
    // A field is enabled only if its gate field is itself enabled, checked recursively along the
    // chain, and the gate's value matches. A gateValue of * accepts any non-empty value.
    enabled=field=>{
      if(field.gateKey==null)return true;
      if(definitions.TryGetValue(field.gateKey,out QualemexSettingField gate)&&!enabled(gate))return false;
      string selected=value(field.gateKey);
      return field.gateValue=="*"?selected.Length>0:selected==field.gateValue;
    };
    // OrderBy keeps the catalog order apart from the moved key. On the Ethernet page profile moves
    // to the front, and on the display page scale moves to the end.
    foreach(QualemexSettingField field in network&&page.title=="以太网"?page.fields.OrderBy(f=>f.key=="profile"?0:1):display?page.fields.OrderBy(f=>f.key=="scale"?1:0):page.fields.AsEnumerable())
    {
      if(display&&field.key=="night")AddDisplayCaption(form,"亮度和颜色",true,3);
      if(display&&field.key=="resolution"){
        AddDisplayLink(form,"夜间模式设置");
        AddDisplayCaption(form,"Windows HD Color",true,46);
        AddDisplayCaption(form,"在上面所选择的显示器上让HDR和WCG视频、游戏和应用中的画面更明亮、更生动。",false,8);
        AddDisplayLink(form,"Windows HD Color 设置");
        AddDisplayCaption(form,"缩放与布局",true,38);
        AddDisplayCaption(form,"更改文本、应用等项目的大小",false,4);
        ComboBox scale=new ComboBox(){AccessibleName="缩放与布局",DropDownStyle=ComboBoxStyle.DropDownList,Width=controlWidth};
        scale.Items.AddRange(new string[]{"100%（推荐）","125%","150%","175%"});
        scale.SelectedIndex=0;
        form.Controls.Add(scale);
      }
      FlowLayoutPanel row=new FlowLayoutPanel(){Width=width-30,AutoSize=true,AutoSizeMode=AutoSizeMode.GrowAndShrink,FlowDirection=FlowDirection.TopDown,WrapContents=false,Margin=new Padding(0,0,0,12)};
      row.Name="row-"+field.key;
      string saved=current(field.key);
      // The value read here is pinned in the draft, so later lookups and the radio Click checks
      // compare against it rather than reading stored settings again.
      draft[field.key]=saved;
      Control control;
      if(network&&field.key=="profile"){
        FlowLayoutPanel choices=new FlowLayoutPanel(){AutoSize=true,FlowDirection=FlowDirection.TopDown,WrapContents=false};
        choices.Controls.Add(new Label(){Text="网络配置文件",AutoSize=true,Margin=new Padding(3,0,3,10)});
        foreach(string option in field.options)
        {
          string text=option;
          // An empty saved profile preselects 公用. Initial checked states are set before the
          // handlers are attached, so building the form fires no change.
          RadioButton input=new RadioButton(){Text=option,AutoSize=true,Checked=(saved.Length==0?"公用":saved)==option};
          input.CheckedChanged+=(sender,e)=>{if(input.Checked)change(field,text);};
          // Click resends the option when the button is checked but the draft still holds another
          // value, covering clicks that raise no CheckedChanged.
          input.Click+=(sender,e)=>{if(input.Checked&&draft[field.key]!=text)change(field,text);};
          choices.Controls.Add(input);
          choices.Controls.Add(new Label(){Text=(option=="公用"?"你的电脑对网络上的其他设备隐藏，不能用于打印机和文件共享。":"适用于你信任的网络，例如在家中或在工作单位。"),AutoSize=true,MaximumSize=new Size(controlWidth,0),Margin=new Padding(3,0,3,8)});
        }
        control=choices;
      }
      else if(edge&&field.kind=="pick"&&new[]{"look","theme","tracking","launch"}.Contains(field.key))
      {
        FlowLayoutPanel choices=new FlowLayoutPanel(){AutoSize=true,MaximumSize=new Size(width-42,0),WrapContents=true};
        row.Controls.Add(new Label(){Text=field.label,AutoSize=true,Margin=new Padding(3,8,3,8)});
        foreach(string option in field.options)
        {
          string text=option;
          RadioButton input=new RadioButton(){Text=option,Checked=saved==option,AutoSize=field.key=="launch",Appearance=field.key=="launch"?Appearance.Normal:Appearance.Button,FlatStyle=FlatStyle.Flat,TextAlign=ContentAlignment.BottomLeft,Size=new Size(118,83),BackColor=Color.White,ForeColor=Color.Black};
          if(field.key!="launch")
          {
            input.FlatAppearance.BorderColor=Color.FromArgb(198,198,198);
            input.FlatAppearance.CheckedBackColor=Color.White;
            if(field.key=="theme"||field.key=="look")DrawEdgeStyleTile(input,field.key,text);
          }
          input.CheckedChanged+=(sender,e)=>{if(input.Checked)change(field,text);};
          input.Click+=(sender,e)=>{if(input.Checked&&draft[field.key]!=text)change(field,text);};
          choices.Controls.Add(input);
        }
        if(field.key=="launch")
        {
          choices.FlowDirection=FlowDirection.TopDown;
          choices.WrapContents=false;
        }
        control=choices;
      }
      else if(field.kind=="switch")
      {
        // A toggle with a separate label is used for network pages outside VPN mode, for the night
        // switch on the display page, and for shuffle on the background page; all other switches
        // become a labelled check box. Either way the value is 开 or 关.
        if(network&&!vpn||display&&field.key=="night"||page.title=="背景"&&field.key=="shuffle"){row.Controls.Add(new Label(){Text=field.label,AutoSize=true,Margin=new Padding(3,0,3,4)});control=new NetworkToggle(){Width=84,Height=25,Checked=saved=="开"};}
        else control=new CheckBox(){Text=field.label,AutoSize=true,Checked=saved=="开"};
        // Whatever control was built above is cast to CheckBox here.
        CheckBox box=(CheckBox)control;box.CheckedChanged+=(sender,e)=>change(field,box.Checked?"开":"关");
      }
      else if(field.key=="lockApps"&&page.title=="锁屏界面")
      {
        row.Controls.Add(new Label(){Text="选择在锁屏界面上显示详细状态的应用",AutoSize=true,Margin=new Padding(3,0,3,8)});
        // The raw slot list is stored under its own key. Its value is committed immediately by
        // permit, even on pages that have a save button.
        string stored=read("lockAppSlots")??saved;
        Action<string[]> permit=slots=>{
          // The stored value keeps catalog order for known apps and appends unknown ones. With
          // options A,B,C and slots C,"",D, the steps Concat, Distinct and Where give C,D, stored
          // as C|D.
          change(field,string.Join("|",field.options.Concat(slots).Distinct().Where(app=>app!="" && slots.Contains(app))));
          commit(new Dictionary<string,string>(){{"lockAppSlots",string.Join("|",slots)}});
        };
        control=new LockScreenAppPicker(stored,permit);
      }
      else if(field.kind=="action")
      {
        // Once run, the value 已执行 is kept, and the label gains an ideographic space and a check
        // mark.
        Button run=new Button(){Text=saved=="已执行"?field.label+"\u3000✓":field.label,AutoSize=true,MinimumSize=new Size(125,30)};
        run.Click+=(sender,e)=>{change(field,"已执行");run.Text=field.label+"\u3000✓";};
        control=run;
      }
      else
      {
        // On the IP page the mode list gets no label, the ip field is shown as IP 地址, and other
        // labels lose their first five characters.
        if(!(ip&&field.key=="ipMode"))row.Controls.Add(new Label(){Text=ip?(field.key=="ip"?"IP 地址":field.label.Substring(5)):field.label,AutoSize=true,Margin=new Padding(3,0,3,3)});
        if(field.kind=="pick")
        {
          ComboBox list=ip&&field.key=="ipMode"?new QualemexDateComboBox(true,false){ClosedSelectionHeight=24,Width=331}:new ComboBox(){DropDownStyle=ComboBoxStyle.DropDownList,Width=controlWidth};
          list.Items.AddRange(ip&&field.key=="ipMode"?new object[]{"自动(DHCP)","手动"}:field.options);
          // An empty saved value selects the first item for the IP mode list and on the display
          // page. Otherwise IndexOf returns -1 when the value is not an option, which leaves
          // nothing selected.
          list.SelectedIndex=(ip&&field.key=="ipMode"||display)&&saved.Length==0?0:Array.IndexOf(field.options,saved);
          // The stored value is always the field option at the selected index, so the two fixed IP
          // mode captions map by position to the first two options.
          list.SelectedIndexChanged+=(sender,e)=>{if(list.SelectedIndex>=0)change(field,field.options[list.SelectedIndex]);};
          control=list;
        }
        else if(field.kind=="multi")
        {
          // Each option gets 20 pixels plus 8, capped at 205 in edge mode or 186 otherwise: 5
          // options give 108, and 10 give 208, which is capped.
          CheckedListBox choices=new CheckedListBox(){CheckOnClick=true,Width=controlWidth,Height=edge?Math.Min(field.options.Length*20+8,205):Math.Min(field.options.Length*20+8,186),BorderStyle=edge?BorderStyle.None:BorderStyle.Fixed3D,IntegralHeight=false};
          string[] values=saved.Split('|');
          for(int i=0;i<field.options.Length;i++)choices.Items.Add(field.options[i],values.Contains(field.options[i]));
          // ItemCheck fires before the item's state changes, so the new state comes from
          // e.NewValue for that index and from GetItemChecked for the rest. Selected options are
          // joined with | in catalog order.
          choices.ItemCheck+=(sender,e)=>{IEnumerable<string> selected=Enumerable.Range(0,field.options.Length).Where(i=>i==e.Index?e.NewValue==CheckState.Checked:choices.GetItemChecked(i)).Select(i=>field.options[i]);change(field,string.Join("|",selected));};
          control=choices;
        }
        else
        {
          TextBox text=new TextBox(){Text=saved,Width=controlWidth,MaxLength=260};
          if(field.kind=="password"){password=text;text.UseSystemPasswordChar=true;}
          // Values are trimmed before validation and storage. If a page has several password
          // fields, only the last one is tied to the reveal switch.
          text.TextChanged+=(sender,e)=>change(field,text.Text.Trim());
          control=text;
        }
      }
      // The save handler finds this control through the field- name prefix in order to focus it.
      control.Name="field-"+field.key;control.AccessibleName=field.label;
      row.Controls.Add(control);
      Label problem=new Label(){AutoSize=true,ForeColor=Color.Maroon,Margin=new Padding(3,0,3,0)};
      // The error label is shown only while it has text, so clearing the message hides it.
      problem.TextChanged+=(sender,e)=>problem.Visible=problem.Text.Length>0;
      problem.Visible=false;
      row.Controls.Add(problem);
      errors.Add(field.key,problem);
      rows.Add(field.key,row);
      form.Controls.Add(row);
    }
    // Pages with a save caption defer commits to this button. Cancel closes without committing
    // anything collected by change.
    if(page.save!=null)
    {
      FlowLayoutPanel footerBlock=new FlowLayoutPanel(){AutoSize=true,WrapContents=false};
      // With a footer supplied, the buttons fill it instead of being appended to the form.
      if(footer!=null){footerBlock.AutoSize=false;footerBlock.Dock=DockStyle.Fill;footerBlock.Padding=ip?new Padding(12,3,0,0):new Padding(5,3,0,0);}
      if(vpn)footerBlock.FlowDirection=FlowDirection.RightToLeft;
      Button save=new Button(){Text=page.save,AutoSize=true,MinimumSize=new Size(98,31)};
      save.Click+=(sender,e)=>{
        Dictionary<string,string> changed=new Dictionary<string,string>();
        // Only fields that are enabled now and were edited are saved; untouched fields and fields
        // disabled by a gate are skipped.
        foreach(QualemexSettingField field in page.fields.Where(f=>enabled(f)&&edited.Contains(f.key)))
        {
          string entered=value(field.key);
          // The first invalid value stops the save: its control gets focus, nothing is committed
          // and the form stays open.
          if(!Allowed(field,entered)){rows[field.key].Controls["field-"+field.key].Focus();return;}
          changed.Add(field.key,entered);
        }
        if(changed.Count>0)commit(changed);
        close();
      };
      Button cancel=new Button(){Text="取消",AutoSize=true,MinimumSize=new Size(80,31)};
      cancel.Click+=(sender,e)=>close();
      if(footer!=null)
      {
        Color buttonColor=vpn?Color.FromArgb(0,120,212):ip?Color.FromArgb(204,204,204):Color.FromArgb(215,215,215);
        foreach(Button button in new[]{save,cancel}){button.Width=vpn?86:ip?166:148;button.Height=31;button.AutoSize=false;button.FlatStyle=FlatStyle.Flat;button.FlatAppearance.BorderSize=0;button.BackColor=buttonColor;button.ForeColor=vpn?Color.White:Color.Black;} }
      // In VPN mode the flow runs right to left, so adding cancel first places it at the right
      // edge with save to its left.
      if(vpn){footerBlock.Controls.Add(cancel);footerBlock.Controls.Add(save);}
      else {footerBlock.Controls.Add(save);footerBlock.Controls.Add(cancel);}
      (footer??form).Controls.Add(footerBlock);
    }
    if(display)
    {
      AddDisplayCaption(form,"多显示器设置",true,32);
      AddDisplayCaption(form,"一些旧式显示器可能不会进行自动连接，选择“检测”即可尝试手动连接。",false,9);
      Button detect=new Button(){Text="检测",Size=new Size(90,31),FlatStyle=FlatStyle.Flat,BackColor=Color.FromArgb(204,204,204)};
      detect.FlatAppearance.BorderSize=0;
      form.Controls.Add(detect);
      AddDisplayLink(form,"高级显示设置");
      AddDisplayLink(form,"图形设置");
    }
    // Applies the initial enabled and visible states, once every row exists in rows.
    dependencies();
    return form;
  }
  static void AddDisplayCaption(FlowLayoutPanel form,string text,bool section,int spacing)
  {
    Label label=new Label(){Text=text,AutoSize=true,MaximumSize=new Size(460,0),Margin=new Padding(3,spacing,3,6)};
    if(section)label.Font=new Font(form.Font.FontFamily,14);
    form.Controls.Add(label);
  }
  static void AddDisplayLink(FlowLayoutPanel form,string text)
  {
    form.Controls.Add(new LinkLabel(){Text=text,AutoSize=true,LinkColor=Color.FromArgb(0,120,212),LinkBehavior=LinkBehavior.HoverUnderline,Margin=new Padding(3,4,3,5)});
  }
  /// <summary>
  /// Custom painting draws a small theme preview above the option text, which sits at the bottom
  /// left.
  /// </summary>
  static void DrawEdgeStyleTile(RadioButton input,string kind,string option)
  {
    input.Paint+=(sender,e)=>{
      // The preview is inset 8 pixels and leaves 34 pixels below for text: a 118 by 83 tile gives
      // a 102 by 49 preview.
      Rectangle preview=new Rectangle(8,8,input.Width-16,input.Height-34);
      Color fill=option=="深色"||option=="深灰"?Color.FromArgb(35,35,35):option=="月光"?Color.FromArgb(194,220,245):option=="浅蓝"?Color.FromArgb(170,204,226):Color.FromArgb(235,235,235);
      using(SolidBrush brush=new SolidBrush(fill))e.Graphics.FillRectangle(brush,preview);
      // The system default option is shown as a split tile: its lower-left triangle is painted
      // black over the fill.
      if(option=="系统默认")e.Graphics.FillPolygon(Brushes.Black,new[]{new Point(preview.Left,preview.Top),new Point(preview.Left,preview.Bottom),new Point(preview.Right,preview.Bottom)});
      if(kind=="theme")
      {
        using(SolidBrush rail=new SolidBrush(ControlPaint.Dark(fill)))e.Graphics.FillRectangle(rail,preview.X,preview.Y,preview.Width,14);
        using(SolidBrush tab=new SolidBrush(fill))e.Graphics.FillRectangle(tab,preview.X+8,preview.Y+7,29,10);
      }
      if(input.Checked)
      {
        using(Pen selected=new Pen(Color.FromArgb(0,120,212),2))e.Graphics.DrawRectangle(selected,1,1,input.Width-3,input.Height-3);
      }
    };
  }
  /// <summary>
  /// Empty input always passes, and so do kinds other than number and IPv4.
  /// </summary>
  static bool Allowed(QualemexSettingField field,string value)
  {
    if(value.Length==0)return true;
    // NumberStyles.None accepts only digits, so -3 and values with spaces fail; the range is
    // inclusive, so with min 1 and max 10, 10 passes and 11 fails.
    if(field.kind=="number"){int number;return int.TryParse(value,NumberStyles.None,CultureInfo.InvariantCulture,out number)&&number>=field.min&&number<=field.max;}
    if(field.kind=="ipv4"){string[] parts=value.Split('.');return parts.Length==4&&parts.All(part=>{byte octet;return part.Length<=3&&byte.TryParse(part,NumberStyles.None,CultureInfo.InvariantCulture,out octet);});}
    return true;
  }
}
