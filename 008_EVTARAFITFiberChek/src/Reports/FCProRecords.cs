/*
 * Converts between line-based CSV text and a DataTable, with a metadata block stored as
 * '#'-prefixed XML lines ahead of the column header line. Reading removes those lines, parses them
 * as XML, and copies each root child element into the table's ExtendedProperties, storing the
 * whole document under "HeaderXml". It then splits the header and the rows with the stored
 * FieldSeparator, or a comma when none is stored. Writing reverses this: it emits HeaderXml again
 * as '#' lines, then joins columns and quoted fields with the stored separator or one chosen from
 * the culture.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Reports
{
	public class FCProRecords
	{
		public const String HeaderXmlRootName = "FCProRecords";
		public static readonly string[] HeaderXmlElementNames = new String[] {
			"SoftwareVersion",
			"RecordDataType",
			"FieldSeparator",
			"JsonData",
			"Culture"
		};
		
		public static DataTable CSVToDataTable ( String[] csvFileLines )
		{
			// The same index counts the leading comment lines, then points at the column header
			// line, then walks the data rows.
			int i = 0;
			List<String> headerLines = new List<String> ();
			while ( i < csvFileLines.Length ) {
				String nextLine = csvFileLines [i].TrimStart ();
				if ( !nextLine.StartsWith ( "#" ) ) {
					break;
				}
				// Every leading '#' is removed, not just one.
				headerLines.Add ( nextLine.TrimStart ( '#' ) );
				i++;
			}
			String headerString = String.Join ( "\n", headerLines.ToArray () );
			// Parse the header as XML
			XDocument xRecords = null;
			try {
				if ( headerString.Length > 0 ) {
					xRecords = XDocument.Parse ( headerString );
				}
			} catch ( Exception ex ) {
				Console.WriteLine ( ex );
			}

			DataTable table = new DataTable ();
			if ( xRecords != null ) {
				foreach ( XElement element in xRecords.Root.Elements () ) {
					// Duplicate element names under the root make Add throw, since the property
					// collection is a Hashtable.
					table.ExtendedProperties.Add ( element.Name.LocalName, element.Value );
				}
				table.ExtendedProperties.Add ( "HeaderXml", xRecords );
			}
			String fieldSeparator = ",";
			if ( table.ExtendedProperties.ContainsKey ( "FieldSeparator" ) ) {
				String p = table.ExtendedProperties ["FieldSeparator"] as String;
				if ( p != null && p.Trim ().Length > 0 ) {
					fieldSeparator = p;
				}
			}
			// The separator becomes a set of characters, so a separator of several characters
			// splits on any one of them.
			char[] fieldDelims = fieldSeparator.ToCharArray ();
			if ( i < csvFileLines.Length ) {
				// This is the column header line
				foreach ( String r in csvFileLines[i++].Split ( fieldDelims ) ) {
					// Column names are split without any quote handling, unlike data rows.
					table.Columns.Add ( r.Trim () );
				}
				// Subsequent lines are content
				for ( ; i < csvFileLines.Length; i++ ) {
					// A row with more fields than columns makes Rows.Add throw. A row with fewer
					// fields leaves the remaining columns at their defaults.
					table.Rows.Add ( SplitFields ( csvFileLines [i], fieldDelims ) );
				}
			}
			return table;
		}

		public static IEnumerable<String> DataTableToCSVFile ( DataTable table, bool excludeHeaders )
		{
			List<String> output = new List<String> ();

			#region Write the headers (extended comments using XML)
			if ( !excludeHeaders ) {
				// First handle headerXml:
				String sHeaderXml = null;
				if ( table.ExtendedProperties.ContainsKey ( "HeaderXml" ) ) {
					// HeaderXml may be stored either as a string or as the XDocument that reading
					// puts there.
					sHeaderXml = table.ExtendedProperties ["HeaderXml"] as String;
					if ( sHeaderXml == null ) {
						XDocument xHeaderXml = table.ExtendedProperties ["HeaderXml"] as XDocument;
						if ( xHeaderXml != null ) {
							XmlWriterSettings outputSettings = new XmlWriterSettings ();
							outputSettings.Indent = true;
							outputSettings.CloseOutput = true;
							outputSettings.IndentChars = "    ";
							outputSettings.Encoding = System.Text.Encoding.Unicode;
							XmlWriter writer = XmlWriter.Create ( new StringBuilder (), outputSettings );
							xHeaderXml.Save ( writer );
							writer.Close ();
							// ToString leaves out the XML declaration, so the emitted lines start
							// at the root element.
							sHeaderXml = xHeaderXml.ToString ();
						}
					}
				}

				if ( sHeaderXml != null && sHeaderXml.Trim ().Length > 0 ) {
					// Blank lines are dropped, and each remaining line is prefixed with "# " so
					// that reading can strip it.
					foreach ( String sHeaderXmlLine in sHeaderXml.Split ( new String[] { "\n\r", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries ) ) {
						output.Add ( "# " + sHeaderXmlLine );
					}
				}
			}
			#endregion
			
			#region Write the table header and content
			String fieldSeparator = null;
			if ( table.ExtendedProperties.ContainsKey ( "FieldSeparator" ) ) {
				String p = table.ExtendedProperties ["FieldSeparator"] as String;
				if ( p != null && p.Trim ().Length > 0 ) {
					fieldSeparator = p;
				}
			}
			if ( fieldSeparator == null ) {
				// For example, a culture with a decimal comma, such as de-DE, gets ";", so numbers
				// do not collide with the separator.
				if ( NumberFormatInfo.CurrentInfo.NumberDecimalSeparator == "." ) {
					fieldSeparator = ",";
				} else {
					fieldSeparator = ";";
				}
			}
			if ( !excludeHeaders ) {
				// Write the table header
				String sHeaderLine =
					String.Join ( fieldSeparator,
						(from DataColumn thisCol in table.Columns
						 select thisCol.ColumnName).ToArray ()
					);
				output.Add ( sHeaderLine );
			}
			// Write each row of the table
			foreach ( DataRow thisRow in table.Rows ) {
				// DBNull values become empty fields through ToString.
				output.Add ( String.Join (
					fieldSeparator,
					(from Object o in thisRow.ItemArray select QuoteField ( o.ToString (), fieldSeparator )).ToArray ()
				) );
			}
			#endregion

			return output;
		}

		public static XDocument CreateDefaultHeaderXml ( String jsonData )
		{
			return CreateDefaultHeaderXml ( jsonData, FCProEnvironment.AppVersion );
		}
		public static XDocument CreateDefaultHeaderXml ( String jsonData, Version softwareVersion )
		{
			XDocument xRecords = new XDocument (
				new XDeclaration ("1.0", "utf-8", "yes")
			);

			XElement recordsRootElement = new XElement ( HeaderXmlRootName );
			foreach ( String hdrName in HeaderXmlElementNames ) {
				XElement node = new XElement ( hdrName );
				// RecordDataType has no case, so it is written as an empty element.
				switch ( hdrName ) {
					case "SoftwareVersion":
						node.Value = softwareVersion.ToString ();
						break;
					case "FieldSeparator":
						node.Value = GetCurrentFieldSepartor ();
						break;
					case "JsonData":
						node.Value = jsonData;
						break;
					case "Culture":
						node.Value = CultureInfo.CurrentCulture.Name;
						break;
				}
				recordsRootElement.Add ( node );
			}
			xRecords.Add ( recordsRootElement );
			return xRecords;
		}

		public static String GetCurrentFieldSepartor ()
		{
			return NumberFormatInfo.CurrentInfo.NumberDecimalSeparator == "." ? "," : ";";
		}

		private static String QuoteField ( String value, String fieldSeparator )
		{
			// Example: the value a,"b" with separator "," becomes "a,""b""".
			if ( value.IndexOfAny ( fieldSeparator.ToCharArray () ) >= 0 || value.Contains ( "\"" ) ) {
				return "\"" + value.Replace ( "\"", "\"\"" ) + "\"";
			}
			return value;
		}

		private static String[] SplitFields ( String line, char[] fieldDelims )
		{
			List<String> fields = new List<String> ();
			StringBuilder field = new StringBuilder ();
			bool inQuotes = false;
			for ( int k = 0; k < line.Length; k++ ) {
				char c = line [k];
				if ( inQuotes ) {
					if ( c == '"' ) {
						// Inside quotes, a doubled quote is read as one literal quote, and a
						// single quote closes the quoted section.
						if ( k + 1 < line.Length && line [k + 1] == '"' ) {
							field.Append ( '"' );
							k++;
						} else {
							inQuotes = false;
						}
					} else {
						field.Append ( c );
					}
				} else if ( c == '"' && field.Length == 0 ) {
					inQuotes = true;
				} else if ( Array.IndexOf ( fieldDelims, c ) >= 0 ) {
					fields.Add ( field.ToString () );
					field.Length = 0;
				} else {
					field.Append ( c );
				}
			}
			// The last field is added after the loop, so an empty line yields one empty field and
			// a trailing separator yields a trailing empty field.
			fields.Add ( field.ToString () );
			return fields.ToArray ();
		}
	}
}
