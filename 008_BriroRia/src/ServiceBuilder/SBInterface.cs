/*
 * Converts a WSDL document at a given location into RODL library XML text, returning a success
 * flag and exposing the XML or an error message through properties read after the call.
 */
using System;
using System.Xml;
using BranoMex.SDK.Rodl;
using System.Text;

namespace BriroRia.ServiceBuilder
{
	public class SBInterface
	{
		string fLastError;

		string fResultRODL;


		public SBInterface()
		{
			
		}
		

        public bool ImportWsdl(string location, 
			bool createNillableWrappers, 
			bool importAllBindings, 
			string libraryName, 
			string @namespace, 
			string stringType)
		{	
			// Both results are reset first, so after a call only the one matching the returned
			// flag holds new content.
			fLastError = "";
			fResultRODL = "";

			try
			{
				// A malformed location makes the Uri constructor throw, which the catch below
				// turns into a false result.
				var parser = new WsdlParser.WsdlParser(new Uri(location),createNillableWrappers, importAllBindings, libraryName, @namespace, stringType);
				var rodl = parser.GetRodlLibrary();
				var doc = new XmlDocument();
				rodl.SaveToXml(doc, false);
				this.fResultRODL = doc.InnerXml;				
				return true;
			}
			catch(Exception ex)
			{
				var sb = new StringBuilder();
				sb.AppendLine("Conversion failed");
				sb.AppendFormat("Reason: {0}", ex.Message);

				if (ex.InnerException != null)
				{
					sb.AppendFormat("Inner exception: {0}", ex.InnerException.Message);
				}
				
				this.fLastError = sb.ToString();
				return false;
			}
		}

		public string LastError
		{
			get
			{
				return this.fLastError;
			}
		}

		public string ResultRODL
		{
			get
			{
				return this.fResultRODL;
			}
		}
	}
}
