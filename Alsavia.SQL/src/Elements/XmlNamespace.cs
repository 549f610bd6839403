/*
 * Writes an XML namespace declaration as a quoted URI followed by AS and the prefix, for use as an
 * item in a WITH list.
 */
namespace Alsavia.SQL.Elements {

	using System.Collections.Generic;

	public class XmlNamespace : WithItem {

		/// <summary>
		/// Namespaces built with this form are virtual.
		/// </summary>
		public XmlNamespace(string prefix, string uri)
			: this(true, prefix, uri) {
		}

		public XmlNamespace(bool isVirtual, string prefix, string uri)
			: base(isVirtual) {

			this.Prefix = prefix;
			this.URI = uri;
		}

		public string Prefix { get; set; }
		public string URI { get; set; }

		/// <summary>
		/// Contributes no nested WITH items.
		/// </summary>
		protected internal override void GetWithItems(List<WithItem> withItems) {
		}

		protected override SqlBuilder Write(SqlBuilder s) {
			// Doubled single quotes keep the URI a single SQL string literal; a null URI is
			// formatted as empty text.
			string uri = this.URI == null ? null : this.URI.Replace("'", "''");
			return s.Add("'{0}' AS {1}", uri, this.Prefix);
		}
	}
}
