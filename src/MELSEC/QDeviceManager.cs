/*
 * Keeps the base's name-keyed device and group caching, but creates devices as QDevice instances.
 */
namespace PlcKit.MELSEC
{
	public class QDeviceManager : FXDeviceManager
	{
		public QDeviceManager()
			:base()
		{
			
		}
		
		/// <summary>
		/// QDevice専用の処理を行う必要があるのでFXDeviceの生成処理をオーバーライド
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		protected override FXDevice CreateDevice(string name)
		{
			return new QDevice(name);
		}
	}
}
