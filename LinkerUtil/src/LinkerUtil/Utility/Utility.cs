// The namespace that LogEvent, LogManager and LogUser import; none of their members comes from
// it, so it holds no type.
namespace LinkerUtil.Utility
{
}
