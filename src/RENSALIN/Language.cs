/*
 * Loads a key-to-text table from a .lng resource or file and translates Windows Forms texts by
 * using each control's current text as the key. The parameterless constructor picks the language
 * from a shared ini file and falls back to "de"; every loading path ends in the StreamReader
 * parser, which fills the dictionary. ChangeControlTexts walks a control tree recursively,
 * dispatching on type name, and passes each text through ChangeText.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace RENSALIN
{
	public class Language : Dictionary<string, string>
	{
		public string this[string keyname]
		{
			// Hides the base indexer: a missing key yields the key wrapped in # signs, e.g. "Save"
			// with no entry gives "#Save#", instead of throwing.
			get{ string value; return TryGetValue(keyname, out value)?value:"#"+keyname+"#";}
		}
		
		/// <summary>
		/// Reverse lookup: returns the key of the first entry whose text equals value, or null when
		/// none matches.
		/// </summary>
		public string GetKey(string value){
			foreach(var item in this) if(item.Value.Equals(value)) return item.Key;
			return null;
		} 
		
		public Language(){
			// Reads Global/Language from RENSALIN.ini under the common application data folder; if
			// that loads no entries or fails, "de" is tried, and an error there leaves the table
			// empty.
			string filename = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			filename += @"\RENSALIN\RENSALIN.ini";
			//try to read last language
			if(File.Exists(filename)){
				try{
					IniClass_Encoded ini = new IniClass_Encoded(filename);
					
					string language = ini["Global", "Language"];
					if(language != null) Common(language);
					if(Count > 0) return;
				} catch { }
			}
			
			//try to read default language
			try{
				//try to maintain default language
				Common("de");
			}catch{}
		}
		
		public Language(string language){
			Common(language);
		}
		public Language(string path, string filename){
			Common(path, filename);
		}
		
		private void Common(string language){
			if(!language.EndsWith(".lng")) language +=".lng";
			Assembly assembly = Assembly.GetEntryAssembly();
			foreach(string name in assembly.GetManifestResourceNames()){
				// A resource whose name ends in "-de.lng" or ".de.lng" matches "de"; only the
				// first match is read, and if nothing was loaded the .lng file beside the
				// executable is used.
				if(name.EndsWith("-"+language) || name.EndsWith("."+language)){
					Common(new StreamReader(assembly.GetManifestResourceStream(name), Encoding.Default));
					break;
				}
			}
			if(Count == 0)
			Common(Path.GetDirectoryName(Application.ExecutablePath), language);
		}
		
		private void Common(string path, string filename){
			if(!filename.EndsWith(".lng")) filename += ".lng";
			Common(new StreamReader(path.TrimEnd('\\') + @"\" + filename));
		}

		private void Common(StreamReader reader){
			if(reader==null) {
				MessageBox.Show("Language-File not found", "Error");
				return;
			}
			while(!reader.EndOfStream){
				try{
					string key;
					string line = reader.ReadLine().Replace("\\r","\r").Replace("\\n","\n").Replace("\\t","\t");
					if(line != null && line.Trim().Length > 0)
					{
						// Text after the first ';' or '#' is dropped and only the first '='
						// splits, so "Save = Speichern ; x" gives key "Save" and value "
						// Speichern", the leading space kept.
						line = line.Trim().Split(';', '#')[0];
						string[] strs = line.Split(new char[]{'='},2);
						key = strs[0].Trim();
						if(strs.Length == 2 && key.Length > 0){
							// The first definition of a key wins; later duplicates are only
							// reported on the console, and an empty value is stored as "No Text".
							if(ContainsKey(key))
								Console.WriteLine("Key '"+key+"' already exists");
							else if(strs[1].Trim().Length == 0)
								this.Add(key, "No Text");
							else this.Add(key, strs[1].TrimEnd());
						}
					}
					
				}catch{}
			}
			
			reader.Close();
		}
		
		#region change text handling
		
		public void ChangeControlTexts(Control.ControlCollection controls){
			if(controls == null || controls.Count == 0) return;
			// A parent without its own parent is taken as the form, whose title is translated
			// along with its controls.
			if(controls[0].Parent != null && controls[0].Parent.Parent == null)
				controls[0].Parent.Text = ChangeText(controls[0].Parent.Text);
			ChangeTexts(controls);
		}
		
		public void ChangeControlTexts(Control control){
			if(control == null) return;
			// Dispatch is by the exact lowercased type name, so derived control classes fall to
			// default and stay unchanged; container cases translate children before the control's
			// own text.
			switch(control.GetType().Name.ToLower()){
				case "combobox": 
					if((control as ComboBox).DropDownStyle == ComboBoxStyle.DropDownList)
						for(int i=0; i<(control as ComboBox).Items.Count; i++)
							(control as ComboBox).Items[i] = ChangeText((control as ComboBox).Items[i].ToString());
					break;
				case "tabpage": 
				case "tabcontrol": 
				case "button": 
				case "checkbox": 
				case "label": 
				case "textbox": 
				case "tablelayoutpanel": 
				case "treeview": 
				case "groupbox": 
				case "radiobutton":
					ChangeTexts(control.Controls);
					control.Text = ChangeText(control.Text);
					break;
					
					
				case "contextmenustrip": 
					ChangeTexts((control as ContextMenuStrip).Items);
					break;
				case "menustrip": 
					ChangeTexts((control as MenuStrip).Items);
					break;
				case "splitcontainer": 
					ChangeTexts((control as SplitContainer).Panel1.Controls);
					ChangeTexts((control as SplitContainer).Panel2.Controls);
					break;
				case "datagridview": 
					foreach(DataGridViewColumn col in (control as DataGridView).Columns)
						col.HeaderText = ChangeText(col.HeaderText);
					break;
				default: break;
			}
		}	
		
		private void ChangeTexts(Control.ControlCollection controls){
			foreach(Control control in controls)
				ChangeControlTexts(control);
		}
		
		private void ChangeTexts(ToolStripItemCollection items){
			foreach(ToolStripItem item in items){
				if(item is ToolStripMenuItem)
					ChangeTexts((item as ToolStripMenuItem).DropDownItems);
				item.Text = ChangeText(item.Text);
			}
		}
		
		private string ChangeText(string text){
			if(text == null) return null;
			// All spaces are removed before lookup, and a trailing ':' or '=' stays outside the
			// key, so "First Name:" looks up "FirstName" and appends ":".
			text = text.Replace(" ", "");
			if(text.Length == 0) return text;
			if(text.Length > 1 && Tools.IsIn(text[text.Length-1], ':', '='))
				return this[text.Substring(0, text.Length-1)] + text[text.Length-1];
			return this[text];
		}
		
		#endregion
	}
}
