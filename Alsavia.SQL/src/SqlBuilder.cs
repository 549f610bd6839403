using System.Diagnostics;
using System.Text;


namespace Alsavia.SQL
{
	//  A TextBuilder uses a stringBuilder to store incremental text
	//  with spacing semantics to identfy "tabbing" and "newlining".
	public class TextBuilder
	{
		protected bool mAtStart;
		protected string mNewline;
		protected char mTabChar;
		protected int mTabCount;
		protected int mTabLevel;
		
		private StringBuilder mStringBuilder;

		public TextBuilder(string newline, char tabChar, int tabCount)
		{
			this.mNewline = newline;
			this.mTabChar = tabChar;
			this.mTabCount = tabCount;
		}
		
		
		//  The underlying StringBuilder object:
		protected StringBuilder StringBuilder
		{
			get
			{
				if (this.mStringBuilder == null)
				{
					this.mStringBuilder = new StringBuilder();
				}

				return this.mStringBuilder;
			}
		}
		
		public override string ToString()
		{
			return this.StringBuilder.ToString();
		}
	}
	
	

	//  Houses the code for converting element objects into SQL.
	//  SqlBuilder serves as a specialized StringBuilder object.
	//  Specifically, it injects formatting data just before adding
	//  the next text.
	public class SqlBuilder : TextBuilder
	{
		//  Dialect governs the database dialect to be considered.
		//  All such translations are stored in a file Resources\{Dialect}.resources.
		//  A given dialect's file has an entry for each idiom in the SQL language
		//  which requires dialect information in order to compile.
		static private string mDialect = @"Microsoft SQL Server 2005";
		static private System.Resources.ResourceManager mResourceManager;
		
		public SqlBuilder(string newline, char tabChar, int tabCount) : base(newline, tabChar, tabCount)
		{
		}
		
		//  Appends a single character to the object, honoring formatting semantics:
		public SqlBuilder Add(char c)
		{
			this.Home();
			this.StringBuilder.Append(c);
			return this;
		}
		
		//  Conditional form for appending a single character, honoring formatting semantics:
		public SqlBuilder Add(bool condition, char c)
		{
			if (condition)
			{
				this.Add(c);
			}
			return this;
		}
		
		//  Appends one or more characters found in a format string, honoring formatting semantics:
		public SqlBuilder Add(string format, params object[] args)
		{
			this.Home();
			this.StringBuilder.AppendFormat(format, args);
			return this;
		}
		
		//  Conditional form for appending one or more characters found in a format string, honoring formatting semantics:
		public SqlBuilder Add(bool condition, string format, params object[] args)
		{
			if (condition)
			{
				this.Add(format, args);
			}
			return this;
		}
		
		//  Appends one or more characters from a Resource file:
		public SqlBuilder AddRes(string format, params object[] args)
		{
			return this.Add(GetString(format), args);
		}
		
		//  The SQL grammar expects parenthetical groups:
		public SqlBuilder Begin()
		{
			return this.Begin(true);
		}
		
		public SqlBuilder Begin(bool group)
		{
			return this.Add(group, '(');
		}
				
		//  Invokes the translation method of a given element:
		public SqlBuilder Build(Alsavia.SQL.Elements.Element element)
		{
			return element.WriteSQL(this);
		}

		//  Syntactic sugar for closing a parenthetical group:
		public SqlBuilder End()
		{
			return this.End(true);
		}
		
		public SqlBuilder End(bool group)
		{
			return this.Add(group, ')');
		}
		
		//  Ends the current line; the next text added is indented:
		public SqlBuilder Newline()
		{
			this.StringBuilder.Append(this.mNewline);
			this.mAtStart = true;
			return this;
		}
		
		//  Translates an element into T-SQL, writing the results into the SqlBuilder's StringBuilder:
		public SqlBuilder Say(Alsavia.SQL.Elements.Element element)
		{
			return element.Say(this);
		}
		
		//  Syntactic sugar for adding a space:
		public SqlBuilder Spc()
		{
			return this.Add(' ');
		}

		public SqlBuilder Tab()
		{
			this.mTabLevel++;
			return this.Newline();
		}
		/// <summary>
		/// Untab does not add a newline; the lower level applies from the next Newline onward.
		/// </summary>
		public SqlBuilder Untab()
		{
			this.mTabLevel--;
			return this;
		}
		
		//  Given an idiomatic resource name, get the dialect specific version; use the
		//  resource name if there's no resource for the dialect.
		public static string GetString(string name)
		{
			// A missing entry returns the name itself, so callers can pass literal SQL text as a
			// resource name.
			return ResourceManager.GetString(name) ?? name;
		}

        public static string Dialect
        {
            get { return mDialect; }
            set
            {
                if (mDialect != value)
                {
                    mDialect = value;
                    // Dropping the manager forces the next read to load the new dialect's
                    // resources.
                    mResourceManager = null;
                }
            }
        }

		protected internal static System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (mResourceManager == null)
				{
					// The resource base name includes the dialect string, so it must match an
					// embedded resource name exactly.
					mResourceManager = new System.Resources.ResourceManager(string.Format(@"Alsavia.SQL.Resources.{0}", mDialect), System.Reflection.Assembly.GetExecutingAssembly());
				}
				
				return mResourceManager;
			}
		}
		
		private void Home()
		{
			if (this.mAtStart)
			{
				// Indentation is written lazily on the first text after a newline, so a Newline
				// with nothing after it leaves no trailing tabs.
				this.StringBuilder.Append(this.mTabChar, this.mTabCount * this.mTabLevel);
				this.mAtStart = false;
			}
		}
	}
}
