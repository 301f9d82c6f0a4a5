/*
 * Declares a class with one public static method, RunDemeanorFactoryTests, which takes no
 * arguments and returns nothing.
 */
using CommonShared;
using ContentManager;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download;
using ZalvaTro.Download.Layers;
using RENRORIX.Contracts;
using RENRORIX.RENRORIXDownload;


namespace RENRORIX.RENRORIXDownload.Assets {
    public class TestDemeanorFactory {

        public static void RunDemeanorFactoryTests() {
        }

    }
}
