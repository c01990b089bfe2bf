using System;
using System.Text;

namespace EVTARA.FIT.Communication.Adapters
{
	/// <summary>
	/// Adapts a byte[] stream to a string stream.
	/// </summary>
	public class StringStream : ConverterAdapter<string, byte[]>
	{
		#region Constructors

		/// <summary>
		/// Initializes a new <see cref="StringStream"/>.
		/// </summary>
		/// <param name="inner">The inner byte[] stream.</param>
		public StringStream(IMessageStream<byte[]> inner) : base(inner)
		{
		}

		#endregion
		
		#region Fields

		private Encoding _encoding = Encoding.UTF8;

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the encoding used for text serialization.
		/// </summary>
		public Encoding Encoding {
			get {
				return _encoding;
			}
			set {
				if (value == null)
					throw new ArgumentNullException("value");

				_encoding = value;
			}
		}

		/// <summary>
		/// Gets or sets whether to strip leading and trailing whitespace before and after serializing text commands.
		/// </summary>
		public bool AutoTrim { get; set; }

		#endregion

		#region Protected Methods
	
		/// <summary>
		/// Converts the specified message from the outer type to the inner type.
		/// </summary>
		/// <param name="msg">The message to convert.</param>
		/// <returns>The converted message.</returns>
		protected override byte[] ConvertOuterToInner(string msg)
		{
			if (AutoTrim)
			{
				msg = msg.Trim();
			}

			return Encoding.GetBytes(msg);
		}

		/// <summary>
		/// Converts the specified message from the inner type to the outer type.
		/// </summary>
		/// <param name="msg">The message to convert.</param>
		/// <returns>The converted message.</returns>
		protected override string ConvertInnerToOuter(byte[] msg)
		{
			string s = Encoding.GetString(msg);
			
			if (AutoTrim)
			{
				s = s.Trim();
			}

			return s;
		}

		#endregion
	}
}
