// TooltipSlider1 names this namespace in a using; no type of it is used.
namespace QLMedia.Control.Player
{
}
