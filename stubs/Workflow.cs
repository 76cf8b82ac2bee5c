// Stand-in for the workflow host's agent base and working set: the host that runs the agents is
// not part of this library.
using System.Collections;

namespace Sage.AOF
{
	/// <summary>
	/// Base of a workflow agent: the host activates it on a working set.
	/// </summary>
	public abstract class Agent
	{
		protected WorkingSetV1 workingSet;

		/// <summary>
		/// Keeps the working set and runs the agent.
		/// </summary>
		public void Activate(WorkingSetV1 ws)
		{
			workingSet = ws;
			OnActivate();
		}

		protected abstract void OnActivate();
	}

	/// <summary>
	/// Named values that the agents of one workflow share.
	/// </summary>
	public class WorkingSetV1
	{
		private Hashtable _values = new Hashtable();

		public void AddValue(string name, object value)
		{
			_values.Add(name, value);
		}

		public void SetValue(string name, object value)
		{
			_values[name] = value;
		}

		public object GetValue(string name)
		{
			return _values[name];
		}

		public bool Contains(string name)
		{
			return _values.Contains(name);
		}
	}

	public class WorkingSet : WorkingSetV1
	{
	}
}
