// Stand-in for the robot controller, a device no machine here has, and for its command and event
// servers. One in-memory controller serves the whole process: it holds the data items, keyed by
// path and item name, and delivers subscriptions. Controller.Write is the controller's own side,
// what a running RAPID program or the simulator kernel does.
namespace DRAVEVIO.Robotics.Dcl.Internal
{
	using System;
	using System.Collections;
	using DRAVEVIO.Robotics.Dcl;

	internal delegate void EventServerHandler(EventServerMsg msg);

	internal enum EventPriority
	{
		Normal = 0,
		High
	}

	internal class EventServerMsg
	{
		internal EventServerMsg(string data, DateTime time)
		{
			_data = data;
			_time = time;
		}

		public string Data
		{
			get {return _data;}
		}
		public DateTime Time
		{
			get {return _time;}
		}

		private string _data;
		private DateTime _time;
	}

	internal class DataSubscription
	{
		// Only path, item name and handler are used by the stand-in.
		public DataSubscription(string path, string name, string parameter, bool flag,
			EventServerHandler handler, uint options)
			: this(path, name, parameter, flag, handler, options, EventPriority.Normal)
		{
		}

		public DataSubscription(string path, string name, string parameter, bool flag,
			EventServerHandler handler, uint options, EventPriority priority)
		{
			_path = path;
			_name = name;
			_handler = handler;
		}

		internal string _path;
		internal string _name;
		internal EventServerHandler _handler;
	}

	internal class Controller
	{
		private Controller() {}

		/// <summary>
		/// Stores the value and delivers it, with the current time, to every subscription to that
		/// path and item name.
		/// </summary>
		internal static void Write(string path, string name, string value)
		{
			_items[Key(path, name)] = value;
			EventServerMsg msg = new EventServerMsg(value, DateTime.Now);
			// A handler may unsubscribe while the message is delivered.
			foreach(DataSubscription sub in (ArrayList)_subscriptions.Clone())
			{
				if(sub._path == path && sub._name == name)
					sub._handler(msg);
			}
		}

		internal static string Key(string path, string name)
		{
			return path + "|" + name;
		}

		internal static Hashtable _items = new Hashtable();
		internal static ArrayList _subscriptions = new ArrayList();
	}

	internal class CmdServer : IDisposable
	{
		internal static CmdServer CreateCmdServer()
		{
			return new CmdServer();
		}

		/// <summary>
		/// Gives the item's value; a missing item throws and leaves value untouched.
		/// </summary>
		internal void Get(string path, string name, object reserved, out string value)
		{
			object item = Controller._items[Controller.Key(path, name)];
			if(item == null)
				throw new GeneralException(ReturnCodeRobAPI.ER_OBJECT_NOT_FOUND, "No item " + name + " at " + path);
			value = (string)item;
		}

		/// <summary>
		/// Stores the value; no event is raised.
		/// </summary>
		internal void Set(string path, string name, string value)
		{
			Controller._items[Controller.Key(path, name)] = value;
		}

		public void Dispose()
		{
		}
	}

	internal class EventServer : IDisposable
	{
		internal static EventServer CreateEventServer()
		{
			return new EventServer();
		}

		internal void Subscribe(ref DataSubscription sub)
		{
			_subscriptions.Add(sub);
			Controller._subscriptions.Add(sub);
		}

		internal void Unsubscribe(DataSubscription sub)
		{
			_subscriptions.Remove(sub);
			Controller._subscriptions.Remove(sub);
		}

		/// <summary>
		/// Ends the subscriptions that are left.
		/// </summary>
		public void Dispose()
		{
			foreach(DataSubscription sub in _subscriptions)
				Controller._subscriptions.Remove(sub);
			_subscriptions.Clear();
		}

		private ArrayList _subscriptions = new ArrayList();
	}
}
