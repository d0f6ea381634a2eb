using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.UI;
using Hunny.Base;
using Hunny.Mime;

namespace Priveren.Web.Common
{
	/// <summary>
	/// This class houses all common application utility functions
	/// </summary>
	public class Utility
	{
		/// <summary>
		/// Converts a number in bytes to its appropriate display units like KB
		/// </summary>
		/// <param name="dSize">size of resource in bytes</param>
		/// <returns></returns>
		public static string GetCorrectDisplayUnits(Decimal dSize)
		{
			return ConvertAmtForDisplay(dSize, true, -1);
		}

		/// <summary>
		/// Gets the correct amount for display.
		/// </summary>
		/// <param name="dSize">The d size.</param>
		/// <param name="iRound">The i round.</param>
		/// <returns></returns>
		public static string GetCorrectDisplayAmt(Decimal dSize, int iRound)
		{
			// The amount is scaled the same way as the unit text, so pair this with
			// GetCorrectDisplayUnits for the same size.
			return ConvertAmtForDisplay(dSize, false, iRound);
		}

		/// <summary>
		/// conversion logic
		/// </summary>
		/// <param name="dSize">Size.</param>
		/// <param name="bShowUnits">if set to <c>true</c> [b show units].</param>
		/// <param name="iRound">The i round.</param>
		/// <returns></returns>
		private static string ConvertAmtForDisplay(Decimal dSize, bool bShowUnits, int iRound)
		{
			// Divides by 1024 once per unit step, so 1536 gives 1.5 with "kb". When bShowUnits is
			// set, only the unit text is returned and the amount is discarded, so the -1 from
			// GetCorrectDisplayUnits never reaches Math.Round.
			string sDispUnits = "b";

			if (dSize >= 1024)
			{
				dSize = dSize / 1024;
				sDispUnits = "kb";
			}

			if (dSize >= 1024)
			{
				dSize = dSize / 1024;
				sDispUnits = "mb";
			}

			if (dSize >= 1024)
			{
				dSize = dSize / 1024;
				sDispUnits = "gb";
			}

			if (dSize >= 1024)
			{
				dSize = dSize / 1024;
				sDispUnits = "tb";
			}

			if (dSize >= 1024)
			{
				dSize = dSize / 1024;
				sDispUnits = "pb";
			} // heh, that last mess should not happen

			if (bShowUnits)
				return sDispUnits;
			
			return System.Math.Round(dSize, iRound).ToString();
		}

		/// <summary>
		/// sets a cookie value to disk
		/// </summary>
		/// <param name="sUserName">user name</param>
		/// <param name="sKey">key</param>
		/// <param name="sValue">value</param>
		public static void SetCookieValue(string sUserName, string sKey, string sValue)
		{
			// Prefixing the user name keeps each user's value under its own cookie on a shared
			// browser.
			string sFinalKey = sUserName + "_" + sKey;

			HttpCookie c = new HttpCookie(sFinalKey, sValue);

			// the duration should be last forever unless the user explicitly resets it
			c.Expires = DateTime.Now.AddYears(100);

			// write the cooke value to disk
			HttpContext.Current.Response.Cookies.Add(c);		
		}

		/// <summary>
		/// Split the full name into first and last names
		/// </summary>
		/// <param name="sFullName">Full Name</param>
		/// <param name="sFirstName">First Name</param>
		/// <param name="sMiddleName">Middle Name</param>
		/// <param name="sLastName">Last Name</param>
		/// <returns></returns>
		public static bool SplitName(String sFullName, ref String sFirstName, ref String sMiddleName, ref String sLastName)
		{
			sFullName = sFullName.Trim(); 
			bool bSuccess = SplitName(sFullName, ref sFirstName, ref sLastName);
			if (bSuccess)
			{
				// The first word becomes the first name and the rest the middle name, so "John
				// Paul Smith" gives John, Paul, Smith. When there is no space, sMiddleName keeps
				// the caller's value.
				int i = sFirstName.IndexOf(" ");
				if (i != -1)
				{
					sMiddleName = sFirstName.Substring(i + 1).Trim();
					sFirstName = sFirstName.Substring(0, i).Trim();
				}
			}
			return bSuccess;
		}

		/// <summary>
		/// Remove the top Email node from the incoming folder.
		/// </summary>
		/// <param name="sFolder">The folder.</param>
		/// <param name="sNode">The node.</param>
		/// <returns></returns>
		public static string RemoveEmailNode(string sFolder, string sNode)
		{
			// Only a prefix at the very start is removed. An empty sNode leaves sFolder unchanged.
			if (sFolder.IndexOf(sNode) == 0)
				sFolder = sFolder.Substring(sNode.Length);

			return sFolder;
		}

		//Bug 1710, when the email body has the character "<" IMAP destroy the XML
		/// <summary>
		/// Xs the MLE ncode.
		/// </summary>
		/// <param name="sValue">The s value.</param>
		/// <returns></returns>
		public static string XMLEncode(string sValue)
		{
			// '&' goes first so the '&' of entities added by the next lines is not escaped again.
			// Apostrophes are left as they are.
			sValue = sValue.Replace("&", "&amp;");
			sValue = sValue.Replace("<", "&lt;");
			sValue = sValue.Replace(">", "&gt;");
			sValue = sValue.Replace("\"", "&quot;");
			return sValue;
		}

		/// <summary>
		/// Xs the ML decode.
		/// </summary>
		/// <param name="sValue">The s value.</param>
		/// <returns></returns>
		public static string XMLDecode(string sValue)
		{
			sValue = sValue.Replace("&lt;", "<");
			sValue = sValue.Replace("&gt;", ">");
			sValue = sValue.Replace("&quot;", "\"");
			sValue = sValue.Replace("&amp;", "&");
			return sValue;
		}

		/// <summary>
		/// Writes to log.
		/// </summary>
		/// <param name="sValue">The s value.</param>
		public static void WriteToLog(string sValue)
		{
			try
			{
				// Commas are removed and the text is cut short before it goes to the server log.
				// Any failure is ignored.
				sValue = sValue.Replace(",", "");
				if (sValue.Length > 80)
					sValue = sValue.Substring(0, 79);

				HttpContext.Current.Response.AppendToLog(sValue);
			}
			catch
			{
				// do not stop the session if log can not be written
			}
		}

		/// <summary>
		/// Split the full name into first and last names
		/// </summary>
		/// <param name="sFullName">Full Name</param>
		/// <param name="sFirstName">First Name</param>
		/// <param name="sLastName">Lastt Name</param>
		/// <returns></returns>
		public static bool SplitName(String sFullName, ref String sFirstName, ref String sLastName)
		{
			// "Smith, John" gives last "Smith" and first "John". Without a comma the last space
			// splits the name, so "John Paul Smith" gives first "John Paul" and last "Smith". A
			// single word goes entirely to sLastName. Returns false only for null, empty, or text
			// that is nothing but wrapping punctuation.
			bool bSuccess = false;

			sFirstName = String.Empty;
			sLastName = String.Empty;
			if (sFullName == null)
				return bSuccess;

			sFullName = sFullName.Trim();
			if (sFullName.Length == 0)
				return bSuccess;

			// Remove quotes first
			char ch = sFullName[0];
			// Strips matching punctuation from both ends, repeatedly, so "'Ann Lee'" and "\"'Ann
			// Lee'\"" both become Ann Lee. A wrapped string of two characters or fewer counts as
			// empty.
			while (Char.IsPunctuation(ch))
			{
				if (sFullName[sFullName.Length-1] != ch)
					break;
				if (sFullName.Length > 2)
				{
					sFullName = sFullName.Substring(1, sFullName.Length - 2);
					ch = sFullName[0];
				}
				else
					return bSuccess;
			}

			sFullName = sFullName.Trim();
			if (sFullName.Length == 0)
				return bSuccess;

			int nPos = sFullName.IndexOf(",");			
			if (nPos != -1)		
			{
				sLastName = sFullName.Substring(0, nPos).Trim();
				sFirstName = sFullName.Substring(nPos + 1).Trim();
				bSuccess = true;
			}
			else
			{
				nPos = sFullName.LastIndexOf(" ");
				if (nPos != -1)
				{
					sFirstName = sFullName.Substring(0, nPos).Trim();
					sLastName = sFullName.Substring(nPos + 1).Trim();
					bSuccess = true;
				}
			}

			if (!bSuccess)
				sLastName = sFullName;

			return true;
		}

		/// <summary>
		/// Finals the release COM object.
		/// </summary>
		/// <param name="o">The o.</param>
		/// <returns></returns>
		public static int FinalReleaseComObject(Object o)
		{
			// Calls ReleaseComObject until the count reaches zero, so the result is always 0.
			int count = System.Runtime.InteropServices.Marshal.ReleaseComObject(o);

			for (; count != 0; count = System.Runtime.InteropServices.Marshal.ReleaseComObject(o))
				;
			return count;
		}

		/// <summary>
		/// Determines whether the specified value is numeric.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>
		/// 	<c>true</c> if the specified value is numeric; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsNumeric(object value) 
		{
			try
			{
				// Only FormatException counts as not numeric. A null value or an overflowing
				// number throws to the caller.
				Convert.ToDouble(value.ToString());
				return true;
			}
			catch(FormatException) 
			{
				return false;
			}
		}

		/// <summary>
		/// Sets the style.
		/// </summary>
		/// <param name="sTagName">Name of the tag.</param>
		/// <param name="sStyle">The style.</param>
		/// <param name="sOption">The option.</param>
		/// <returns></returns>
		public static string SetStyle(string sTagName, string sStyle, string sOption)
		{
			StringBuilder sb = new StringBuilder(@"");
			sb.Append(@"<script language=""javascript"">");
			sb.Append(Environment.NewLine);
			sb.AppendFormat(@"document.getElementById(""{0}"").{1} = ""{2}"";", HandleJavascriptReservedChars(sTagName), sStyle, HandleJavascriptReservedChars(sOption));
			sb.Append(Environment.NewLine);
			sb.Append(@"</script>");

			return sb.ToString();
		}

		/// <summary>
		/// Displays the javascript alert.
		/// </summary>
		/// <param name="sMessage">The message.</param>
		/// <returns></returns>
		public static string DisplayJavascriptAlert(string sMessage)
		{
			StringBuilder sb = new StringBuilder(@"");
			sb.Append(@"<script language=""javascript"">");
			sb.Append(Environment.NewLine);
			sb.AppendFormat(@"alert('{0}')", HandleJavascriptReservedChars(sMessage));
			sb.Append(Environment.NewLine);
			sb.Append(@"</script>");

			return sb.ToString();
		}

		/// <summary>
		/// Handles the javascript reserved chars.
		/// </summary>
		/// <param name="sMessage">The message.</param>
		/// <returns></returns>
		public static string HandleJavascriptReservedChars(string sMessage)
		{
			// Both quote kinds are escaped, so the result fits inside single- or double-quoted
			// JavaScript literals.
			StringBuilder sb = new StringBuilder(sMessage.Length);
			foreach (char ch in sMessage)
			{
				switch (ch)
				{
					case '\\':
						sb.Append("\\\\");
						break;
					case '\'':
						sb.Append("\\'");
						break;
					case '"':
						sb.Append("\\\"");
						break;
					case '\r':
						sb.Append("\\r");
						break;
					case '\n':
						sb.Append("\\n");
						break;
					case '<':
						// Escaping '<' and '>' keeps a "</script>" inside the value from closing
						// the surrounding script block.
						sb.Append("\\u003c");
						break;
					case '>':
						sb.Append("\\u003e");
						break;
					// U+2028 and U+2029 end a line inside a JavaScript string literal, so they are
					// escaped like \r and \n.
					case '\u2028':
						sb.Append("\\u2028");
						break;
					case '\u2029':
						sb.Append("\\u2029");
						break;
					default:
						sb.Append(ch);
						break;
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Gets the HTML string.
		/// </summary>
		/// <param name="textString">The text string.</param>
		/// <returns></returns>
		public static string GetHTMLString(string textString) 
		{
			// Line breaks become <br>, and spaces right after a <br> become &nbsp; so the
			// indentation of each line survives HTML whitespace collapsing.
			string htmlString = textString.Replace("\r\n", "<br>");
			int stringLen = htmlString.Length;
			StringBuilder htmlStringBuilder = new StringBuilder(htmlString);
			int nAddedChars = 0;			

			int i = 0;
			while (i < stringLen) 
			{
				int nBRTagIndex = htmlString.IndexOf("<br>", i);
				if(nBRTagIndex != -1) 
				{
					int nSpaceCount = 0;					
					int index = nBRTagIndex+4;
					int nScanIndex = index;
					if(index < stringLen) 
					{
						string sChar = htmlString.Substring(nScanIndex,1);
						while(sChar.Equals(" ") && (nScanIndex+1 < stringLen)) 
						{
							nSpaceCount += 1;					
							nScanIndex += 1;
							sChar = htmlString.Substring(nScanIndex,1);
						}
						if(nSpaceCount > 0) 
						{
							// Each space turned into "&nbsp;" makes the builder five characters
							// longer than htmlString, so a position found in htmlString is shifted
							// by five for every space already replaced.
							htmlStringBuilder = htmlStringBuilder.Remove(index + (nAddedChars * 5), nSpaceCount);
							for(int j=0; j<nSpaceCount; j++) 
							{
								htmlStringBuilder = htmlStringBuilder.Insert(index + (nAddedChars * 5), "&nbsp;");						
								index += 6;
							}
						}

					}

					i = (nBRTagIndex + nSpaceCount + 1);
					nAddedChars += nSpaceCount;

				}
				else
				{
					i++;
				}

			}		
			return htmlStringBuilder.ToString();
		}

		//Bug 1501, Fix stream cut off the to: sender
		/// <summary>
		/// Refines the email address.
		/// </summary>
		/// <param name="address">The address.</param>
		/// <returns></returns>
		public static string RefineEmailAddress(string address)
		{
			try
			{
			if (address.IndexOf("<") > -1)
			{
				int sindex = address.IndexOf("<")+1;
				int eindex = address.IndexOf(">");
				int len = eindex - sindex;
				string email = address.Substring(sindex, len);
				return email;
			}
			else
				return address;
			}
			catch (Exception)
			{
				return address;
			}
		}

        /// <summary>
        /// Decodes every encoded word of the form =?charset?B|Q?text?= in sText and keeps the text
        /// between words as it is. Any malformed word, failed decode or unknown charset returns the
        /// whole original sText unchanged.
        /// </summary>
        public static string DecodeText(string sText)
        {
            /*
             * This function is to decode
             * the string preconditioned in pattern
             * =?Big5?Q? 2n6G16XM_0V8fovgOj PATZ-UCQPn5b-2oFyaNOYMjgubu6 ?= #EML
            * should look like:
             * =?Big5?Q?CU4R2n6G16XM_0V8fovgOj11d1c2PATZ-UCQPn5b-2oFyaNOYMjgubu611b116E116Eg116Egt116Eg2a8fb11b116E11b1166HVi161A155m161AVG116E9912tV9912CU16KW-11@16KWe6}11bCU911b116E11a%2r2wb_2~i6tg16Xttw%CU_;11a116Eu2315M11aOj116ELB2vO116Ee6Rw_G16_UCQPb-2ocg2o116E35U11c" ?=113A116E!!#EML
             * 
             * One important observation is the provideds string will have =? then use "Q" encoding stream ?= end
             */
            int nIndex = 0;
            string strDecoded = string.Empty;

            do
            {
                int nWordStart = sText.IndexOf("=?", nIndex);
                if (nWordStart == -1)
                {
                    strDecoded += sText.Substring(nIndex);
                    break;
                }

                if (nWordStart > nIndex)
                {
                    strDecoded += sText.Substring(nIndex, nWordStart - nIndex);
                }

                nWordStart += 2;
                int nNextQuestPos = sText.IndexOf("?", nWordStart);
                if ((nNextQuestPos == -1) || (nNextQuestPos == nWordStart))
                {
                    // is not encoded, return original text
                    return sText;
                }

                string charset = sText.Substring(nWordStart, nNextQuestPos - nWordStart);
                // .Net doesn't support these aliases
                if (string.Compare(charset, "gbk", true) == 0 ||
                    string.Compare(charset, "gb18030", true) == 0)
                {
                    charset = "gb2312";
                }
                else if (string.Compare(charset, "iso-2022-jp-2", true) == 0)
                {
                    charset = "iso-2022-jp";
                }
                else if (string.Compare(charset, "sen_850200_b", true) == 0)
                {
                    charset = "iso-8859-15";
                }

                nWordStart = nNextQuestPos + 1;
                if (nWordStart + 1 >= sText.Length)
                    return sText;	// no encoding letter and '?' after the charset, return the original text
                // Any encoding letter other than B, in either case, is decoded as Q.
                bool bIsBEncoded = (Char.ToUpper(sText[nWordStart]) == 'B');
                // Skips the encoding letter and the '?' after it.
                nWordStart += 2;

                nNextQuestPos = sText.IndexOf("?=", nWordStart);
                if (nNextQuestPos == -1)
                {
                    // is not encoded, return original text
                    return sText;
                }
                // An empty encoded text adds nothing to the result.
                if (nNextQuestPos > nWordStart)
                {
                    // decode
                    string s = sText.Substring(nWordStart, nNextQuestPos - nWordStart);
                    ByteString bs = null;
                    if (bIsBEncoded)
                    {
                        bs = Hunny.Mime.EncodedWord.BDecode(new ByteString(s));
                    }
                    else
                    {
                        bs = Hunny.Mime.EncodedWord.QDecode(new ByteString(s));
                    }

                    if (bs == null)
                        return sText;	// cannot decode, just return the original text

                    byte[] decodedByte = new byte[bs.Length];
                    Array.Copy(bs.Data, 0, decodedByte, 0, bs.Length);
                    string word = string.Empty;
                    try
                    {
                        byte[] output = Encoding.Convert(Encoding.GetEncoding(charset), Encoding.Unicode, decodedByte);
                        word = Encoding.Unicode.GetString(output);
                    }
                    catch (Exception) // not supported charset - just return original text
                    {
                        return sText;
                    }
                    strDecoded += word;
                }
                // Continues after the closing "?=".
                nIndex = nNextQuestPos + 2;

            } while (nIndex < sText.Length);

            return strDecoded;
        }

        /// <summary>
        /// Checks, ignoring case, that the whole string is wrapped in =? and ?= and names Q or B
        /// encoding.
        /// </summary>
        public static bool IsWordEncoded(string strWord)
        {
            if (strWord.StartsWith("=?") && strWord.EndsWith("?="))
            {
                string str = strWord.ToLower();
                return str.Contains("?q?") || str.Contains("?b?");
            }
            
            return false;
        }

        /// <summary>
        /// Decodes only the first encoded word and drops any text before and after it. Malformed
        /// input or an unknown charset returns sWord unchanged. An empty encoded text gives an
        /// empty string.
        /// </summary>
        public static string DecodeWord(string sWord)
        {
            int nWordStart = sWord.IndexOf("=?");
            if (nWordStart == -1)
            {
                return sWord;
            }

            nWordStart += 2;
            int nNextQuestPos = sWord.IndexOf("?", nWordStart);
            if ((nNextQuestPos == -1) || (nNextQuestPos == nWordStart))
            {
                // is not encoded, return original text
                return sWord;
            }

            string charset = sWord.Substring(nWordStart, nNextQuestPos - nWordStart);
            // .Net doesn't support these aliases
            if (string.Compare(charset, "gbk", true) == 0 ||
                string.Compare(charset, "gb18030", true) == 0)
            {
                charset = "gb2312";
            }
            else if (string.Compare(charset, "iso-2022-jp-2", true) == 0)
            {
                charset = "iso-2022-jp";
            }
            else if (string.Compare(charset, "sen_850200_b", true) == 0)
            {
                charset = "iso-8859-15";
            }

            nWordStart = nNextQuestPos + 1;
            if (nWordStart + 1 >= sWord.Length)
                return sWord;	// no encoding letter and '?' after the charset, return the original text
            bool bIsBEncoded = (Char.ToUpper(sWord[nWordStart]) == 'B');
            nWordStart += 2;

            nNextQuestPos = sWord.IndexOf("?=", nWordStart);
            if (nNextQuestPos == -1)
            {
                // is not encoded, return original text
                return sWord;
            }

            if (nNextQuestPos == nWordStart)
                return string.Empty;

            // decode
            string s = sWord.Substring(nWordStart, nNextQuestPos - nWordStart);
            ByteString bs = null;
            if (bIsBEncoded)
            {
                bs = Hunny.Mime.EncodedWord.BDecode(new ByteString(s));
            }
            else
            {
                bs = Hunny.Mime.EncodedWord.QDecode(new ByteString(s));
            }

            if (bs == null)
                return sWord;	// cannot decode, just return the original text

            byte[] decodedByte = new byte[bs.Length];
            Array.Copy(bs.Data, 0, decodedByte, 0, bs.Length);
            string word = string.Empty;
            try
            {
                byte[] output = Encoding.Convert(Encoding.GetEncoding(charset), Encoding.Unicode, decodedByte);
                word = Encoding.Unicode.GetString(output);
            }
            catch (Exception) // not supported charset - just return original text
            {
                return sWord;
            }

            return word;
        }

        /// <summary>
        /// True for an empty string. 127 still counts as ASCII.
        /// </summary>
        public static bool IsAscii(string sWord)
        {
            for (int i=0; i<sWord.Length; i++)
            {
                if (sWord[i] > 127)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns sWord unchanged when it is empty, when the charset is us-ascii, or when every
        /// character is in the range 0x20 to 0x7F. Otherwise it builds one encoded word. An empty
        /// charset means utf-8, and a charset ByteString cannot use raises CharsetException.
        /// </summary>
        public static string EncodeWord(string sWord, string charset)
	    {
		    if (sWord.Length == 0 || string.Compare(charset, "us-ascii", true) == 0)
			    return sWord;

		    // if there are no control or non-ASCII characters, just return the sWord
		    int nCount = 0;
		    char ch;
		    for (nCount=0; nCount<sWord.Length; nCount++)
		    {
			    ch = sWord[nCount];
 			    if (ch < ' ' || ch > 127)
				    break;
		    }

		    if (nCount == sWord.Length) 
			    return sWord;

		    // .Net doesn't support these aliases
            bool bUseBEncoding = false;
            if (string.Compare(charset, "gbk", true) == 0 || 
			    string.Compare(charset, "gb18030", true) == 0)
            {
			    charset = "gb2312";
                bUseBEncoding = true;
            }
            else if (string.Compare(charset, "iso-2022-jp-2", true) == 0)
            {
			    charset = "iso-2022-jp";
                bUseBEncoding = true;
            }
		    else if (string.Compare(charset, "sen_850200_b", true) == 0)
			    charset = "iso-8859-15";
		    else if (charset.Length == 0)
			    charset = "utf-8";

		    // encode
		    EncodedWord pEncodedWord = new EncodedWord();
		    pEncodedWord.Charset = charset;
		    try
		    {
			    pEncodedWord.DecodedText = new ByteString(sWord, charset);
		    }
		    catch (Exception) // not supported charset - just return charset error
		    {
			    throw new CharsetException();
		    }
            // B encoding is chosen for the GB, Big5 and ISO-2022-JP families, and Q for all other
            // charsets.
            if (bUseBEncoding || string.Compare(charset, "iso-2022-jp", true) == 0 ||
                string.Compare(charset, "gb2312", true) == 0 || string.Compare(charset, "big5", true) == 0)
                pEncodedWord.EncodingType = 'B';
            else
			    pEncodedWord.EncodingType = 'Q';

		    pEncodedWord.Assemble();

		    return pEncodedWord.ToString();
	    }

	    /// <summary>
	    /// Uses the same pass-through rules and charset mapping as EncodeWord. The encoding goes
	    /// through Text with FoldingEnabled set, and the choice between B and Q is left to it.
	    /// </summary>
	    public static string EncodeWordEx(string sWord, string charset)
	    {
		    if (sWord.Length == 0 || string.Compare(charset, "us-ascii", true) == 0)
			    return sWord;

		    // if there are no control or non-ASCII characters, just return the sWord
		    int nCount = 0;
		    char ch;
		    for (nCount=0; nCount<sWord.Length; nCount++)
		    {
			    ch = sWord[nCount];
 			    if (ch < ' ' || ch > 127)
				    break;
		    }

		    if (nCount == sWord.Length) 
			    return sWord;

		    // .Net doesn't support these aliases
		    if (string.Compare(charset, "gbk", true) == 0 || 
			    string.Compare(charset, "gb18030", true) == 0)
			    charset = "gb2312";
		    else if (string.Compare(charset, "iso-2022-jp-2", true) == 0)
			    charset = "iso-2022-jp";
		    else if (string.Compare(charset, "sen_850200_b", true) == 0)
			    charset = "iso-8859-15";
		    else if (charset.Length == 0)
			    charset = "utf-8";

		    // encode
		    Text pEncodedText = new Text();
		    pEncodedText.SetUnicodeText(sWord, charset);
		    pEncodedText.FoldingEnabled = true;
		    pEncodedText.Assemble();

		    return pEncodedText.ToString();
	    }

	    public static string ConvertCpToUnicode(string sWord, string charset)
	    {
		    if (sWord.Length == 0 || charset.Length == 0)
			    return sWord;

		    // .Net doesn't support these aliases
		    if (string.Compare(charset, "gbk", true) == 0 || 
			    string.Compare(charset, "gb18030", true) == 0)
			    charset = "gb2312";
		    else if (string.Compare(charset, "iso-2022-jp-2", true) == 0)
			    charset = "iso-2022-jp";
		    else if (string.Compare(charset, "sen_850200_b", true) == 0)
			    charset = "iso-8859-15";

		    // Only the low byte of each character is kept, so sWord must hold one raw byte per
		    // character. Any character above 0xFF loses its high byte.
		    byte[] bf = new byte[sWord.Length];
            int i;
		    for (i=0; i<sWord.Length; i++)
			    bf[i] = (byte)sWord[i];

		    // GetEncoding throws for a charset name .NET does not know, and nothing here catches
		    // it.
		    byte[] output = Encoding.Convert(Encoding.GetEncoding(charset), Encoding.Unicode, bf);
		    
		    return Encoding.Unicode.GetString(output);
	    }

        /// <summary>
        /// SplitEncodedName uses this to encode the split parts back in the charset of the
        /// original.
        /// </summary>
        public static string GetEncodingCharset(string sText)
        {
            Text pText = new Text(new ByteString(sText));
            pText.Parse();
            return pText.Charset;
        }

        /// <summary>
        /// Decodes the name, splits it, and encodes each part again in the charset found in the
        /// original. Returns first and last name, or a single element holding the original
        /// undecoded strName when it cannot be split.
        /// </summary>
        public static string[] SplitEncodedName(string strName)
        {
            string strCharset = GetEncodingCharset(strName);
            string strNewName = DecodeText(strName);
            string strFirstName = string.Empty;
            string strLastName = string.Empty;
            string[] rtn;
            if (SplitName(strNewName, ref strFirstName, ref strLastName))
            {
                rtn = new string[2];
                rtn[0] = EncodeWord(strFirstName, strCharset);
                rtn[1] = EncodeWord(strLastName, strCharset);
                return rtn;
            }

            rtn = new string[1];
            rtn[0] = strName;
            return rtn;
        }

        public static bool StringFindEx(string str, string toFind)
        {
	        bool bInQuote = false;
	        int i;
	        char ch;

	        // A double quote toggles the quoted state, and toFind matches only outside quotes.
	        // toFind must not be empty, since its first character is read. The comparison is
	        // case-sensitive.
	        for (i=0; i<str.Length; i++)
	        {
		        ch = str[i];
		        if (ch == '"')
			        bInQuote = !bInQuote;
		        else if (bInQuote == false)
                {
                    if (ch == toFind[0] && string.Compare(toFind, 0, str, i, toFind.Length, false) == 0)
                        return true;
                }
	        }

	        return false;
        }

        /// <summary>
        /// Replaces strOld only outside double-quoted sections, and quote characters are always
        /// copied. For str a"a"a, old a and new b, the result is b"a"b.
        /// </summary>
        public static string StringReplaceEx(string str, string strOld, string strNew)
        {
	        if (strOld.Length == 0)
		        return str;

            StringBuilder sb = new StringBuilder();
	        int nLast = strOld.Length - 1;
	        bool bInQuote = false;
	        char ch;
	        int i;

	        for (i=0; i<str.Length; i++)
	        {
		        ch = str[i];
		        if (ch == '"')
		        {
			        bInQuote = !bInQuote;
			        sb.Append(ch);
		        }
		        else if (bInQuote == false && ch == strOld[0])
		        {
			        if (string.Compare(strOld, 0, str, i, strOld.Length, false) == 0)
			        {
				        sb.Append(strNew);
				        // Together with the loop's increment, this moves past the whole match.
				        i += nLast;
			        }
			        else
                        sb.Append(ch);
		        }
		        else
                    sb.Append(ch);
	        }

	        return sb.ToString();
        }

        /// <summary>
        /// Encodes the whole string as one shifted run in the IMAP modified base64 form: UTF-16
        /// big-endian bytes, base64 without '=' padding, '/' written as ',', all wrapped in '&amp;'
        /// and '-'. For "Ä" (U+00C4) the bytes 00 C4 give "AMQ=", so the result is "&amp;AMQ-".
        /// Every character is encoded, ASCII ones included.
        /// </summary>
        public static string ModBase64Encode(string str)
        {
            byte[] bf = new byte[str.Length*2];
            int i = 0;
            int j;
            for (; i<str.Length; i++)
            {
                j = 2*i;
                bf[j] = (byte)(str[i]>>8);
                bf[j+1] = (byte)(str[i] & 0x00FF);
            }

            string s = System.Convert.ToBase64String(bf);
            int n = s.IndexOf('=');
            string strMod = string.Empty;
            if (n == -1)
                strMod = string.Format("&{0}-", s);
            else
                strMod = string.Format("&{0}-", s.Substring(0, n));

            return strMod.Replace('/', ','); 
        }
        
        public static string ModBase64Decode(string str)
        {
            // The input is the text between '&' and '-'. An empty run is the escaped form "&-" and
            // stands for a literal ampersand.
            if (str.Length == 0)
                return "&";

            // change ',' to '/'
            str = str.Replace(',', '/');

            // add trailing '='
            int nAppendText = 4 - (str.Length % 4);
            // A remainder of 2 or 3 after division by 4 needs two or one '=' ("AMQ" becomes
            // "AMQ="). A remainder of 0 needs none. A remainder of 1 is left as it is and makes
            // FromBase64String throw FormatException.
            if (nAppendText == 1 || nAppendText == 2)
            {
                while (nAppendText-- > 0)
                {
                    str += '=';
                }
            }

            // decode
            byte[] bf = System.Convert.FromBase64String(str);
            // The bytes are UTF-16 big-endian, matching the order ModBase64Encode writes them.
            byte[] output = Encoding.Convert(Encoding.BigEndianUnicode, Encoding.Unicode, bf);
		    return Encoding.Unicode.GetString(output);
        }

        public static string DecodeModBase64Text(string str)
        {
	        int i;
	        char ch;
            string strOutput = string.Empty;

	        for (i=0; i<str.Length; i++)
	        {
		        ch = str[i];
		        if (ch == '&')
		        {
			        // Only a '-' after the '&' ends a run. "&-" yields '&', and an '&' with no
			        // later '-' is copied as it is.
			        int k = i+1;
			        int j = str.IndexOf('-', k);
			        if (j > k)
			        {
				        strOutput += ModBase64Decode(str.Substring(k, j-k));
				        i = j;
			        }
			        else if (j == k)
			        {
				        strOutput += "&";
				        i = j;
			        }
			        else
                        strOutput += ch;
		        }
		        else
                    strOutput += ch;
	        }

	        return strOutput;
        }
	}
}
