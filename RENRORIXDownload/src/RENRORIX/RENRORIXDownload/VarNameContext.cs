/*
 * Wraps another player context and passes every call through to it, except that variable lookups
 * through the overload with an event output also collect each distinct variable's system event.
 * VarNameList holds the upper-cased names already seen, and _EventCollection holds the matching
 * events. Both are created on the first lookup that returns an event. The two-argument overload
 * routes through that overload, so it collects too; the IScheduled overload goes straight to the
 * wrapped context and does not. Event subscriptions stay on this wrapper and fire only when a
 * derived class calls the matching On method.
 */
using System;
using System.Collections.Generic;
using Common.Engine;
using ContentManager.DataModel;
using ContentManager.Util;
using RENRORIX.Contracts;

namespace RENRORIX.RENRORIXDownload
{
	public class VarNameContext : IPlayerContext
	{
		private readonly IPlayerContext _Context;

		public IMCPSystemEventCollection _EventCollection;

		public List<string> VarNameList;

		public IPlayerContext InternalContext => _Context;

		public VarNameContext(IPlayerContext context)
		{
			_Context = context;
		}

		public TimeSource TimeSource => _Context.TimeSource;

		public bool TryGetVariableValue(string name, out string value)
		{
			IMCPSystemEvent varEvent;
			return TryGetVariableValue(name, out value, out varEvent);
		}

		/// <summary>
		/// Example: looking up "Temp" and then "TEMP", each returning an event, stores "TEMP" once
		/// and adds only the first event. Recording depends only on a non-null event, not on the
		/// returned success flag.
		/// </summary>
		public bool TryGetVariableValue(string name, out string value, out IMCPSystemEvent varEvent)
		{
			bool result = _Context.TryGetVariableValue(name, out value, out varEvent);
			if (varEvent != null)
			{
				if (_EventCollection == null)
				{
					_EventCollection = new RENRORIXSystemEventCollection();
				}
				if (VarNameList == null || !VarNameList.Contains(name.ToUpper()))
				{
					if (VarNameList == null)
					{
						VarNameList = new List<string>();
					}
					VarNameList.Add(name.ToUpper());
					_EventCollection.Add(varEvent);
				}
			}
			return result;
		}

		public bool TryGetVariableValue(IScheduled sc, string name, out string value)
		{
			return _Context.TryGetVariableValue(sc, name, out value);
		}

		public bool TryGetRuntimeVariableValue(string name, out string value)
		{
			return _Context.TryGetRuntimeVariableValue(name, out value);
		}

		public bool TryGetResourceValue(string name, out string value)
		{
			return _Context.TryGetResourceValue(name, out value);
		}

		public IEnumerable<ResourceDataSource> Resources => _Context.Resources;

		public IDictionary<string, object> Objects => _Context.Objects;

		public void UpdateResources(IList<Event> resources, int sequenceNumber)
		{
			_Context.UpdateResources(resources, sequenceNumber);
		}

		public Channel Channel => _Context.Channel;

		public IDataLookupHelper DataHelper => _Context.DataHelper;

		public DeploymentAttributes DeploymentAttributes => _Context.DeploymentAttributes;

		/// <summary>
		/// Subscriptions made through the interface land in this private event and are not passed
		/// on to the wrapped context.
		/// </summary>
		private event EventHandler<ResourcesNeededEventArgs> ResourcesNeeded;

		event EventHandler<ResourcesNeededEventArgs> IPlayerContext.ResourcesNeeded
		{
			add
			{
				ResourcesNeeded += value;
			}
			remove
			{
				ResourcesNeeded -= value;
			}
		}

		public void SetRuntimeVariable(string name, string value)
		{
			_Context.SetRuntimeVariable(name, value);
		}

		public bool ToggleRuntimeVariable(string name)
		{
			return _Context.ToggleRuntimeVariable(name);
		}

		public void UnsetRuntimeVariable(string name)
		{
			_Context.UnsetRuntimeVariable(name);
		}

		public event EventHandler<FieldEventArgs<string>> RuntimeVariableChanged;

		private event EventHandler ResourcesChanged;

		event EventHandler IPlayerContext.ResourcesChanged
		{
			add
			{
				ResourcesChanged += value;
			}
			remove
			{
				ResourcesChanged -= value;
			}
		}

		/// <summary>
		/// Reads and writes go straight to the wrapped context, and FormatProviderChanged is not
		/// raised here.
		/// </summary>
		public IFormatProvider FormatProvider
		{
			get
			{
				return _Context.FormatProvider;
			}
			set
			{
				_Context.FormatProvider = value;
			}
		}

		private event EventHandler FormatProviderChanged;

		event EventHandler IPlayerContext.FormatProviderChanged
		{
			add
			{
				FormatProviderChanged += value;
			}
			remove
			{
				FormatProviderChanged -= value;
			}
		}

		protected virtual void OnResourcesNeeded(ResourcesNeededEventArgs e)
		{
			this.ResourcesNeeded?.Invoke(this, e);
		}

		protected virtual void OnRuntimeVariableChanged(FieldEventArgs<string> e)
		{
			this.RuntimeVariableChanged?.Invoke(this, e);
		}

		protected virtual void OnFormatProviderChanged()
		{
			this.FormatProviderChanged?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnResourcesChanged()
		{
			this.ResourcesChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
