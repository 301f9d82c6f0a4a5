using System.Data.Common;

using ContentManager.Util;

namespace ZalvaTro.Download {
}
