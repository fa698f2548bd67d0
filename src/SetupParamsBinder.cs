using System;
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;
using Sherpa.DataTierInterface;

namespace DraroRel.Data
{
	/// <summary>
	/// Lets a saved query build only the query parameters and the lists they hold; any other
	/// type in the stream fails the read.
	/// </summary>
	public class SetupParamsBinder : SerializationBinder
	{
		private static readonly Type[] mTypes = { typeof(SampleBrowserParam), typeof(SampleBrowserParam.ActiveState),
			typeof(MonitorBrowserParam), typeof(SequenceBrowserParam), typeof(ArrayList), typeof(ColFilterList) };

		public override Type BindToType(string assemblyName, string typeName)
		{
			string assembly = new AssemblyName(assemblyName).Name;
			foreach (Type type in mTypes)
			{
				if (type.FullName == typeName && type.Assembly.GetName().Name == assembly)
					return type;
			}
			throw new SerializationException("Unexpected type in Query Parameters: " + typeName);
		}
	}
}
