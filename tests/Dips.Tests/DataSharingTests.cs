/*
 * Round-trips an object through DataSharingModule: the type is registered, saved to a temporary
 * .tar path, loaded back by type and compared field by field. Loading that same file as a type it
 * does not hold must throw InvalidOperationException. Saving a type that was never registered must
 * throw the same exception and leave no file behind. Each test builds its own GUID-named path, so
 * runs cannot collide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LORRAVIA.DataSharing;
using Xunit;

namespace Dips.Tests;

public class DataSharingTests
{
    public class SharedPackage
    {
        public bool IsMetric { get; set; }
        public List<double> Values { get; set; } = new();
        /// <summary>
        /// A public field, not a property; the round trip asserts that its value comes back as
        /// well.
        /// </summary>
        public string Name = "";
    }

    public class NeverRegistered
    {
        public int Value { get; set; }
    }

    [Fact]
    public void DataSharing_saves_a_registered_package_and_loads_it_back()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tar");
        try
        {
            // Both calls are made before SaveObject; the second test shows that saving without
            // registration throws.
            DataSharingModule.Register<SharedPackage>().Register();
            DataSharingModule.SaveObject(new SharedPackage { IsMetric = true, Values = { 1.5, 2.5 }, Name = "sets" }, path, null);

            var loaded = Assert.IsType<SharedPackage>(DataSharingModule.LoadObject(path, typeof(SharedPackage)));
            Assert.True(loaded.IsMetric);
            Assert.Equal(new[] { 1.5, 2.5 }, loaded.Values);
            Assert.Equal("sets", loaded.Name);

            // The file holds a package of another type only: loading that type fails.
            DataSharingModule.Register<NeverRegistered>();
            Assert.Throws<InvalidOperationException>(() => DataSharingModule.LoadObject(path, typeof(NeverRegistered)));
        }
        finally
        {
            // File.Delete does not throw when the file is absent, so this cleanup also runs
            // cleanly if SaveObject never wrote the file.
            File.Delete(path);
        }
    }

    [Fact]
    public void DataSharing_refuses_an_unregistered_type_and_writes_nothing()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tar");
        Assert.Throws<InvalidOperationException>(() => DataSharingModule.SaveObject(new NeverRegistered(), path, null));
        // Checks that the failed save left no partial file at the path.
        Assert.False(File.Exists(path));
    }
}
