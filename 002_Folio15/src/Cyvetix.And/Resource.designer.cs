namespace Cyvetix.And
{
	// ReSharper disable InconsistentNaming
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource
	{
		static Resource()
		{
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class String
		{
			// aapt resource value: 0x7f030000
			public static int ApplicationName = 2130771968;
			
			// aapt resource value: 0x7f030001
			public static int Hello = 2130771969;
			
			static String()
			{
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String()
			{
			}
		}
	}
}
