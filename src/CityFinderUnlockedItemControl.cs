/*
 * Holds the image loader for one unlocked-item icon in a city-finder row.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bellanor
{
  public class CityFinderUnlockedItemControl : Control
  {
    public ImageLoader image;    
  }
}
