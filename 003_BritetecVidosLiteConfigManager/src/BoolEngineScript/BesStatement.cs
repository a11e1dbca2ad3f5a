/*
 * Holds an if-statement's condition in Expression and its action in Statement, and writes them
 * back as source text such as "if(Motion(1))then Relay(1):=true;".
 */
namespace Britetec.VidosLite.ConfigManager.BoolEngineScript
{
	public class BesStatement : BesObject
	{
		public string Expression
		{
			get { return m_expression; }
			set { m_expression = value; }
		}
		public string Statement
		{
			get { return m_statement; }
			set { m_statement = value; }
		}

		private string m_expression = "";
		private string m_statement = "";
		
		public BesStatement()
		{
		}
		
		/// <summary>
		/// The braced block always runs; IsComment only adds the "//" prefix. The method appends
		/// the object's comment text and then CRLF.
		/// </summary>
		public string GetSourceCode()
		{
			string src = "";
			if (IsComment)
				src = "//";
			{
				src += Name + "(" + m_expression	+ ")then " + m_statement	+ ";";
				src += GetCommentSrcCode();
			}
			src += "\r\n";
			return src;
		}
	}
}
