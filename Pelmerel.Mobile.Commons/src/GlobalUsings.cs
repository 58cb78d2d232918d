// Commons.Core's ITimer, not System.Threading.ITimer (imported implicitly).
global using ITimer = Pelmerel.Mobile.Commons.Core.Net.ITimer;
