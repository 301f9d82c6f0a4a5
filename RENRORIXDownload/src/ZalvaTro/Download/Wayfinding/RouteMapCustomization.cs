using System.Data.Common;

namespace ZalvaTro.Download.Wayfinding {
}
