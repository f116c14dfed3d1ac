/*
 * Wraps a database mapper that is initialized from connection info in the constructor and returns
 * LB objects as an enumeration; once Dispose clears the connection info, fetching throws.
 */
using System;

using LBEnumLib;
using LBDatabaseMapperLib;
using LBDomainObjectsLib;

namespace Nokia.LBDBConv
{
	class LBDataFetcher : IDisposable
	{
		private ILBConnectionInfo m_connInfo = null;

		private ILBDatabaseMapper DB = new LBDatabaseMapperClass();

		public LBDataFetcher(ILBConnectionInfo connInfo)
		{
			m_connInfo = connInfo;
			DB.Init(m_connInfo, 0);
		}

		public void Dispose()
		{
			m_connInfo = null;
		}

		public ILBObjectEnum FetchAllLBObjectIDs()
		{
			CheckInit();
			// The cast throws InvalidCastException if GetLBObjects returns another type.
			return (ILBObjectEnum)DB.GetLBObjects(1, Constants.LB_INVALID_DATETIME, Constants.LB_INVALID_DATETIME, -2147483647, -2147483647, 1, 0, null, null, false, null, false);
		}

		#region "Private methods"
		private void CheckInit()
		{
			// A null connection info, whether passed to the constructor or cleared by Dispose,
			// ends up here.
			if (m_connInfo == null)
			{
				throw new Exception("Invalid initialization. Provide connection info & resource loader via Init method before using any other methods from this class");
			}
		}
		#endregion
	}
}
