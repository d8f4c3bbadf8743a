/*
 * Holds the controller online by hand for the object's lifetime: construction turns automatic
 * online off and goes online, and disposal turns automatic online back on.
 */
using System;
using Evravan.Industrie.LightCore;

namespace JalleRel.IO.Spf
{
	public class SpfManualOnline : IDisposable
	{
		public SpfManualOnline() {
			this.Enabled = true;
		}

		public void Dispose() {
			this.Enabled = false;
		}
		/// <summary>
		/// Write-only; each set resolves Spf from the container, and false only re-enables
		/// automatic online without calling Offline.
		/// </summary>
		public Boolean Enabled {
			set { 
				var spf = ContainerProvider.Get().Resolve<Spf>();
				spf.AutoOnline(!value);
				if(value) {
					spf.Online();
				}
			}
		}
	}
}
