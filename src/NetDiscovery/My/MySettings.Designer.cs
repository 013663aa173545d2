namespace NetDiscovery.My
{
    [System.CodeDom.Compiler.GeneratedCode("MyTemplate", "8.0.0.0")]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    internal sealed class MySettings
    {
        public static MySettings Default { get; } = new MySettings();
    }
}
