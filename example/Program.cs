using System;

namespace Priveren.Web.Common.Example
{
	/// <summary>
	/// Shows a message line as the mail back end does: the sender's name and address from a raw
	/// From header, the message size and the IMAP folder name.
	/// </summary>
	public class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 3)
			{
				Console.Error.WriteLine("usage: Example.exe <From header> <size in bytes> <IMAP folder>");
				return 1;
			}

			string sFrom = args[0];
			int nIndex = sFrom.IndexOf("<");
			string sName = Utility.DecodeText(nIndex == -1 ? string.Empty : sFrom.Substring(0, nIndex));
			string sFirstName = string.Empty;
			string sLastName = string.Empty;
			Utility.SplitName(sName, ref sFirstName, ref sLastName);
			Decimal dSize = Decimal.Parse(args[1]);

			Console.WriteLine("first name: " + sFirstName);
			Console.WriteLine("last name:  " + sLastName);
			Console.WriteLine("address:    " + Utility.RefineEmailAddress(sFrom));
			Console.WriteLine("size:       " + Utility.GetCorrectDisplayAmt(dSize, 1) + " " + Utility.GetCorrectDisplayUnits(dSize));
			Console.WriteLine("folder:     " + Utility.DecodeModBase64Text(args[2]));
			return 0;
		}
	}
}
