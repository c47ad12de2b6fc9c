/*
 * Checks that ModuleLoadExceptionHandlerException's text frames its message, primary and nested
 * exceptions, and that a BinaryFormatter round trip keeps all three and the same text.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using g;
using Xunit;

public class ExceptionTests
{
    [Fact]
    public void Text_frames_all_three_and_serialization_keeps_the_nested_exception()
    {
        var ex = new ModuleLoadExceptionHandlerException("load failed", new IOException("primary"), new InvalidOperationException("nested"));
        string s = ex.ToString();
        Assert.StartsWith("\ng.ModuleLoadExceptionHandlerException: load failed\n--- Start of primary exception ---\nSystem.IO.IOException: primary\n--- End of primary exception ---\n\n--- Start of nested exception ---\nSystem.InvalidOperationException: nested\n--- End of nested exception ---\n", s);
        // With no nested exception its frame stays, holding an empty line.
        Assert.Contains("--- Start of nested exception ---\n\n--- End", new ModuleLoadExceptionHandlerException("m", null, null).ToString());

        var bf = new BinaryFormatter();
        var ms = new MemoryStream();
        bf.Serialize(ms, ex);
        ms.Position = 0;
        var back = (ModuleLoadExceptionHandlerException)bf.Deserialize(ms);
        Assert.Equal("load failed", back.Message);
        Assert.Equal("primary", back.InnerException.Message);
        Assert.Equal("nested", back.NestedException.Message);
        // Equal text shows the nested exception survived serialization along with the message and
        // inner exception.
        Assert.Equal(s, back.ToString());
    }
}
