/*
 * Supplies the fixed titles and icon paths the Media Center list maker host shows for this
 * converter add-in, read through its properties.
 */
using System;
using Microsoft.MediaCenter.AddIn;
using Microsoft.MediaCenter.AddIn.ListMaker;

namespace MediaCenter.TSListConverter.AddIn
{
	public class CBrandInfo : MarshalByRefObject, IBrandInfo
	{
		public string ViewListPageTitle { get{return "Mpeg-2 files to convert ";}}
		public string SaveListButtonTitle{get{return "Convert";}}
		public string PageTitle { get { return "ElteVia TSConverter  ";}}
		/// <summary>
		/// This prompt describes the f and t codes that the conversion step later reads back from
		/// the list title.
		/// </summary>
		public string CreatePageTitle{get{return "Enter Format/Track (DVR-MS, MPG, TS): f[0|1|2] t[0|1]";}}
		public string ViewListButtonTitle{get{return "Conversion List";}}

		public string ViewListIcon
		{
			get
			{
				// Each icon path is the Program Files folder of the running machine with a fixed
				// relative path appended.
				string path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
				path += @"\DVBPortal\TSConverter\dvr-ms.png"	;	
				return path;
			}
		}

		public string MainIcon
		{
			get
			{
				string path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
				path += @"\DVBPortal\TSConverter\mcelogo.png"	;	
				return path;	
			}	
		}

		public string StatusBarIcon
		{
			get
			{
				string path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
				path += @"\DVBPortal\TSConverter\tsconverter.gif"	;	
				return path;	
			}
		}
	}
}
