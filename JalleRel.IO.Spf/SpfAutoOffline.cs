/*
 * Disposing it calls Offline on the Spf instance resolved from the container, so a using block
 * ends a session offline; construction does nothing.
 */
using System;
using Evravan.Industrie.LightCore;

namespace JalleRel.IO.Spf
{
	public class SpfAutoOffline : IDisposable
	{
		
		public SpfAutoOffline()
		{
		}
		
		public virtual void Dispose()
		{
			ContainerProvider.Get().Resolve<Spf>().Offline();
		}
	}
}
