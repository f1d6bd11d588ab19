// The player menu's namespace (NicknameUpdater uses it).
namespace Assets.Scripts.Menu
{
}
