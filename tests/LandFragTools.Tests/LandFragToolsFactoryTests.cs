/*
 * Checks that the factory offers exactly one tool, ClassifyFrag, and that its COM registration
 * methods, found by reflection and called as regasm calls them, add its class key to the function
 * factories category and then remove it.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Geoprocessing;
using Xunit;

namespace LandFragTools.Tests
{
    public class LandFragToolsFactoryTests
    {
        [Fact]
        public void OffersClassifyFragAlone()
        {
            var factory = new LandFragToolsFactory();

            IEnumGPName names = factory.GetFunctionNames();
            Assert.Equal("ClassifyFrag", names.Next().Name);
            // A second Next giving null shows that only one name is listed.
            Assert.Null(names.Next());
            Assert.Equal("Classify Landcover Fragmentation", factory.GetFunction("ClassifyFrag").DisplayName);
            // An unknown name gives null rather than throwing.
            Assert.Null(factory.GetFunction("New Tool"));
        }

        [Fact]
        public void RegistersInTheFunctionFactoriesCategory()
        {
            // The key has the form regasm hands to the methods: the class id in braces under
            // HKEY_CLASSES_ROOT\CLSID.
            string key = @"HKEY_CLASSES_ROOT\CLSID\{" + LandFragToolsFactory.ClassId + "}";

            Invoke<ComRegisterFunctionAttribute>(key);
            Assert.Contains(key, GPFunctionFactories.Keys);
            Invoke<ComUnregisterFunctionAttribute>(key);
            Assert.DoesNotContain(key, GPFunctionFactories.Keys);
        }

        /// <summary>
        /// Calls the factory's method that carries the attribute, as regasm does.
        /// </summary>
        private static void Invoke<TAttribute>(string regKey) where TAttribute : Attribute
        {
            // Single throws unless exactly one static non-public method carries the attribute.
            typeof(LandFragToolsFactory).GetMethods(BindingFlags.Static | BindingFlags.NonPublic)
                .Single(method => method.IsDefined(typeof(TAttribute)))
                .Invoke(null, new object[] { regKey });
        }
    }
}
