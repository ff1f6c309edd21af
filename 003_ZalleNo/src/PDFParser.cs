using System.Text;
using iTextSharp.text.pdf;

namespace ZalleNo
{
   public class PDFParser
   {
       /// <summary>
       /// The number of chars examined at the end of the stream
       /// when doing pattern matches.
       /// </summary>
       static private int _numberOfCharsToKeep = 15;

       /// <summary>
       /// Examines the pages of a PDF file and attempts to decipher
       /// whether any of them contains text.
       /// </summary>
       /// <param name="inFileName">Path of the PDF file</param>
       /// <returns></returns>
       public bool ContainsText(string inFileName)
       {
           PdfReader reader = null;
           try
           {
               // Any failure, including an unreadable or encrypted file, makes the method report
               // no text.
               reader = new PdfReader(inFileName);

               for (int j = 1; j <= reader.NumberOfPages; j++)
               {
                   // More than five extracted characters on any page counts as text.
                   // GetPageContent returns the raw page content stream, so glyph codes are read
                   // only as single bytes.
                   if (ExtractTextFromPDFBytes(reader.GetPageContent(j)).Length > 5)
                       return true;
               }
           }
           catch
           {

           }
           finally
           {
               try
               {
                   if (reader != null) reader.Close();
               }
               catch
               {

               }
           }

           return false;
       }

       /// <summary>
       /// This method processes an uncompressed Adobe (text) object 
       /// and extracts text.
       /// </summary>
       /// <param name="input">uncompressed</param>
       /// <returns></returns>
       private string ExtractTextFromPDFBytes(byte[] input)
       {
           if (input == null || input.Length == 0) return "";

           try
           {
               string resultString = "";

               // Flag showing if we are we currently inside a text object
               bool inTextObject = false;

               // Flag showing if the next character is literal 
               // e.g. '\\' to get a '\' character or '\(' to get '('
               bool nextLiteral = false;

               // () Bracket nesting level. Text appears inside ()
               int bracketDepth = 0;

               // Keep previous chars to get extract numbers etc.:
               char[] previousCharacters = new char[_numberOfCharsToKeep];
               for (int j = 0; j < _numberOfCharsToKeep; j++) previousCharacters[j] = ' ';


               for (int i = 0; i < input.Length; i++)
               {
                   // Each byte becomes one char. Multi-byte or hex-string text is not decoded.
                   char c = (char)input[i];

                   if (inTextObject)
                   {
                       // Position the text
                       if (bracketDepth == 0)
                       {
                           // Outside brackets, operators that move to a new line emit line breaks,
                           // and Tj emits a space, so words from separate operators do not run
                           // together.
                           if (CheckToken(new string[] { "TD", "Td" }, previousCharacters))
                           {
                               resultString += "\n\r";
                           }
                           else
                           {
                               if (CheckToken(new string[] { "'", "T*", "\"" }, previousCharacters))
                               {
                                   resultString += "\n";
                               }
                               else
                               {
                                   if (CheckToken(new string[] { "Tj" }, previousCharacters))
                                   {
                                       resultString += " ";
                                   }
                               }
                           }
                       }

                       // End of a text object, also go to a new line.
                       if (bracketDepth == 0 && CheckToken(new string[] { "ET" }, previousCharacters))
                       {
                           inTextObject = false;
                           resultString += " ";
                       }
                       else
                       {
                           // Start outputting text
                           if (c == '(' && bracketDepth == 0 && !nextLiteral)
                           {
                               bracketDepth = 1;
                           }
                           else
                           {
                               // Stop outputting text
                               if (c == ')' && bracketDepth == 1 && !nextLiteral)
                               {
                                   bracketDepth = 0;
                               }
                               else
                               {
                                   // Just a normal text character:
                                   if (bracketDepth == 1)
                                   {
                                       // Only print out next character no matter what. 
                                       // Do not interpret.
                                       if (c == '\\' && !nextLiteral)
                                       {
                                           nextLiteral = true;
                                       }
                                       else
                                       {
                                           // Only printable ASCII and bytes 128–254 are kept;
                                           // control bytes inside strings are dropped.
                                           if ((c >= ' ' && c <= '~') ||
                                               (c >= 128 && c < 255))
                                           {
                                               resultString += (c).ToString();
                                           }

                                           nextLiteral = false;
                                       }
                                   }
                               }
                           }
                       }
                   }

                   // Store the recent characters for when we have to go back for a checking
                   for (int j = 0; j < _numberOfCharsToKeep - 1; j++)
                   {
                       previousCharacters[j] = previousCharacters[j + 1];
                   }
                   previousCharacters[_numberOfCharsToKeep - 1] = c;

                   // Start of a text object
                   if (!inTextObject && CheckToken(new string[] { "BT" }, previousCharacters))
                   {
                       inTextObject = true;
                   }
               }

               return resultString;
           }
           catch
           {
               return "";
           }
       }

       /// <summary>
       /// Check if a certain 1 or 2 character token just came along, between whitespace. 
       /// (Encoding is a little tricky, see code below where the function is used.)
       /// </summary>
       /// <param name="tokens">Tokens.</param>
       /// <param name="recent"> recent.</param>
       /// <returns></returns>
       private bool CheckToken(string[] tokens, char[] recent)
       {
           foreach (string token in tokens)
           {
               int start = _numberOfCharsToKeep - 1 - token.Length;
               if (new string(recent, start, token.Length) == token &&
                   ((recent[_numberOfCharsToKeep - 1] == ' ') ||
                   (recent[_numberOfCharsToKeep - 1] == 0x0d) ||
                   (recent[_numberOfCharsToKeep - 1] == 0x0a)) &&
                   ((recent[start - 1] == ' ') ||
                   (recent[start - 1] == 0x0d) ||
                   (recent[start - 1] == 0x0a)))
               {
                   return true;
               }
           }
           return false;
       }
    }
}
