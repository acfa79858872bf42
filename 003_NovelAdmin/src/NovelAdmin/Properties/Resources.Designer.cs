namespace NovelAdmin.Properties
{
	[global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCode]
	internal class Resources
	{
		private static object culture;

		private static global::System.Resources.ResourceManager resourceManager;

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static object Culture
		{
			set
			{
				culture = value;
			}
		}

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManagerInstance
		{
			get
			{
				if (object.ReferenceEquals(resourceManager, null))
				{
					resourceManager = new global::System.Resources.ResourceManager("NovelAdmin.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceManager;
			}
		}

		internal Resources()
		{
		}
	}
}
