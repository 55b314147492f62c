using System;
using WfrLib;
using Xunit;

namespace WfrLib.Tests
{
    public class CreateObjectTests
    {
        // No ProgID is registered on this platform, so GetTypeFromProgID gives null.
        [Fact]
        public void CreateObjectThrowsWhenTheProgIdIsNotRegistered()
        {
            Assert.Throws<ArgumentNullException>(() => PdfClient.CreateObject());
            Assert.Throws<ArgumentNullException>(() => PdfServer.CreateObject());
            Assert.Throws<ArgumentNullException>(() => PdfServer.CreateObject("localhost"));
        }
    }
}
