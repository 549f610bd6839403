/*
 * Runs a small demonstration of each library from Main, one after another, and writes the results
 * to the console. One Subscriber instance is used throughout. It implements the subscriber,
 * publisher and observer interfaces of the imported libraries and of the older global Observer
 * library, so it serves as a channel subscriber, an Issue observer and an event sender.
 * IssueFields answers the condition's field questions by fixed rules. Issue reports a change
 * through PropertyHasChanged each time its Title is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using OblaVo.ActiveObjects;
using OblaVo.Bacchus.BusinessObjects.Security;
using OblaVo.Bacchus.ServiceClient;
using OblaVo.Filters.Conditions;
using OblaVo.Metadata;
using OblaVo.Observer;
using Alsavia.SQL;
using Alsavia.SQL.Elements.Terms;
using OblaVo.Utilities;

namespace Example
{
	/// <summary>
	/// One job of each library, printed to the console.
	/// </summary>
	public class Program
	{
		public static void Main()
		{
			// 001: a login to the application server stand-in, in-process, and the user's non-instance permissions.
			AuthenticationInfo login = ApplicationServerClientProxy.DefaultInstance().Login(null, "ann", "ann-pw", "Main", new ServiceCallerArgs());
			// The permission query is keyed on the SessionID that Login returned, so this line
			// depends on the login above succeeding.
			Console.WriteLine("ServiceClient: permissions of ann: " + string.Join(", ", SecurityClient.GetInstance().GetNonInstanceSpecificPermissions(login.SessionID)));

			// 006: a condition's display text and criteria text.
			Condition condition = new SimpleCondition("Issue.Title", "co", "pump") & !new SimpleCondition("Issue.Count", "gt", 2);
			// IssueFields answers every path with fixed values: Issue.Count is a Number, any other
			// path is a String, and captions are empty.
			condition.LookupValues = new IssueFields();
			Console.WriteLine("Filters.Conditions: " + condition + "  =>  " + condition.ToCriteriaString("Issue"));

			// 003: a SELECT built with QueryBuilder over two joined tables.
			QueryBuilder queryBuilder = new QueryBuilder();
			queryBuilder.AddTable("Customer", "ID", "Name").AddPrimaryKey("ID");
			// Order.CustomerID is declared a foreign key to Customer, and the select below follows
			// the path Order.CustomerID.Name through it.
			queryBuilder.AddTable("Order", "ID", "CustomerID", "Total").AddForeignKey("Customer", "CustomerID");
			SelectQuery query = new SelectQuery(queryBuilder);
			query.Select(query["Order.Total"], query["Order.CustomerID.Name"]);
			// The >= operator on a column term gives the condition object that Where takes, here
			// Order.Total >= 100.0.
			query.Where = query["Order.Total"] >= 100.0;
			Console.WriteLine("Alsavia.SQL: " + query.ToSQL(" ", ' ', 0));

			// 002: a channel event reaching a subscriber.
			Subscriber subscriber = new Subscriber();
			EventChannels.Subscribe("Issues", subscriber);
			// The subscriber is also passed as the sender, which it can be because Subscriber
			// implements IPublisher.
			EventChannels.Publish("Issues", subscriber, "Saved", 42);

			// 004: a change of a business object reaching its observer.
			Issue issue = new Issue();
			issue.Register(subscriber);
			// Setting Title calls PropertyHasChanged("Title") on the Issue that the subscriber was
			// registered with on the line above.
			issue.Title = "Pump leaks";

			// 005: a metadata store look-up.
			MetadataStore store = new MetadataStore();
			ClassInfo info = new ClassInfo("Issue", "Issue", "IssueID");
			info.AddMember(new OblaVo.Metadata.MemberInfo { Name = "Title", DbTable = "Issue", DbColumn = "Title", DataType = DataType.String });
			store.AddClassInfo(info);
			// Finds the class by its name and then the member by its name, giving the DbColumn set
			// above: "Title".
			Console.WriteLine("Metadata: Issue.Title is stored in column " + store.GetClassInfo("Issue").GetMember("Title").DbColumn);

			// 007: a channel event of the older library.
			global::Observer.EventChannels.Register("Risks", subscriber);
			// The older library takes the sender first and the channel second, and it subscribes
			// through Register rather than Subscribe.
			global::Observer.EventChannels.Publish(subscriber, "Risks", "Raised", 3);
		}
	}

	/// <summary>
	/// The two ChannelNotification overloads differ only in their parameter types: one takes the
	/// sender, channel and arguments, the other takes the older library's single ChannelEvent.
	/// </summary>
	public class Subscriber : ISubscriber, IPublisher, IObserver, global::Observer.ISubscriber, global::Observer.IPublisher
	{
		public void ChannelNotification(IPublisher sender, string channelName, ObserverEventArgs e)
		{
			Console.WriteLine("OblaVo.Observer: channel " + channelName + " event " + e.Name + " = " + e.Value);
		}

		public void Notification(IObservable sender, ObserverEventArgs e)
		{
			Console.WriteLine("ActiveObjects: observer got " + e.Name + " = " + e.Value);
		}

		public void ChannelNotification(global::Observer.ChannelEvent evt)
		{
			Console.WriteLine("Observer: channel " + evt.Channel + " event " + evt.Name + " = " + evt.Value);
		}
	}

	/// <summary>
	/// The field types of an issue, as a caller of the filter conditions supplies them.
	/// </summary>
	public class IssueFields : ILookupValues
	{
		/// <summary>
		/// RegisterHelper fills this list, and LookupHelpers hands the same list out, not a copy.
		/// </summary>
		private readonly List<ILookupValueHelper> mHelpers = new List<ILookupValueHelper>();

		public string GetFieldCaption(string path) { return string.Empty; }
		public IList GetLookupList(string path) { return new ArrayList(); }
		public string GetReferenceTypeName(string path) { return null; }
		public string GetValueCaption(string path, int key) { return key.ToString(); }
		public string GetCalculatedFieldName() { return null; }
		public string GetCalculatedPath(string path, int itemID) { return null; }
		public DataType GetDataType(string path) { return path == "Issue.Count" ? DataType.Number : DataType.String; }
		public FieldMetadata GetFieldMetadata(string path) { return new FieldMetadata(); }
		public IList<ILookupValueHelper> LookupHelpers { get { return mHelpers; } }
		public Dictionary<int, DateTimeRange> GetPeriodValues() { return new Dictionary<int, DateTimeRange>(); }
		public void RegisterHelper(ILookupValueHelper helper) { mHelpers.Add(helper); }
	}

	[Serializable]
	public class Issue : ActiveBusinessBase<Issue>
	{
		private string mTitle;

		public string Title
		{
			get { return mTitle; }
			// The field is assigned before PropertyHasChanged, so anything notified reads the new
			// Title.
			set { mTitle = value; PropertyHasChanged("Title"); }
		}
	}
}
