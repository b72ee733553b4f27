/*
 * Asks each of the three controls, through IObjectSafety, about two interfaces. For IDispatch it
 * expects supported 3 and enabled 1, the safe-for-untrusted-caller flag; for IPersistPropertyBag
 * it expects enabled 2, the safe-for-untrusted-data flag. Any other interface gets E_NOINTERFACE
 * for both get and set.
 */
using System;
using Xunit;

namespace ActiveXLibrary.Tests
{
    public class ObjectSafetyTests
    {
        private static readonly Guid IID_IDispatch = new Guid("00020400-0000-0000-C000-000000000046");
        private static readonly Guid IID_IPersistPropertyBag = new Guid("37D84F60-42CB-11CE-8135-00AA004BB851");
        private static readonly Guid IID_Other = new Guid("00000000-0000-0000-C000-000000000046");
        private const int S_OK = 0;
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int E_NOINTERFACE = unchecked((int)0x80004002);

        public static TheoryData<Type> Controls => new TheoryData<Type> { typeof(ActiveXUpload), typeof(ActiveXRecord), typeof(ActiveXScreen) };

        [Theory]
        [MemberData(nameof(Controls))]
        public void AnswersInternetExplorersSafetyQueries(Type controlType)
        {
            IObjectSafety safety = (IObjectSafety)Activator.CreateInstance(controlType);
            // enabled starts at -1 so the assertions show the call really wrote it.
            int supported = 0, enabled = -1;

            Guid riid = IID_IDispatch;
            Assert.Equal(S_OK, safety.GetInterfaceSafetyOptions(ref riid, ref supported, ref enabled));
            Assert.Equal(3, supported);
            Assert.Equal(1, enabled);

            riid = IID_IPersistPropertyBag;
            Assert.Equal(S_OK, safety.GetInterfaceSafetyOptions(ref riid, ref supported, ref enabled));
            Assert.Equal(2, enabled);

            riid = IID_Other;
            Assert.Equal(E_NOINTERFACE, safety.GetInterfaceSafetyOptions(ref riid, ref supported, ref enabled));
            Assert.Equal(E_NOINTERFACE, safety.SetInterfaceSafetyOptions(ref riid, 1, 1));

            // 只有屏蔽码内启用的选项正好是该接口的选项时才成功
            riid = IID_IDispatch;
            // Worked cases for IDispatch: mask 1 with enabled 3 gives 3 & 1 = 1, which equals its
            // option, so S_OK. Mask 3 with enabled 3 leaves 3, so E_FAIL. Mask 2 with enabled 2
            // leaves 2, which is not 1, so E_FAIL.
            Assert.Equal(S_OK, safety.SetInterfaceSafetyOptions(ref riid, 1, 1));
            Assert.Equal(S_OK, safety.SetInterfaceSafetyOptions(ref riid, 1, 3));
            Assert.Equal(E_FAIL, safety.SetInterfaceSafetyOptions(ref riid, 3, 3));
            Assert.Equal(E_FAIL, safety.SetInterfaceSafetyOptions(ref riid, 2, 2));
            riid = IID_IPersistPropertyBag;
            Assert.Equal(S_OK, safety.SetInterfaceSafetyOptions(ref riid, 2, 2));
            Assert.Equal(E_FAIL, safety.SetInterfaceSafetyOptions(ref riid, 1, 1));
        }
    }
}
