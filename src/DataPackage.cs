/*
 * Groups a package's assets into named bundles and sets each asset's atlas tag. UpdateDataBundles
 * rebuilds dataBundles from scratch. It sorts dataAssets by load level and then by name. Each
 * asset with a specificBundle goes into a bundle of that name, and the rest are split into
 * numbered bundles whose sprite capacity comes from assetPerBundleNumber. A last pass over every
 * bundle tags each asset from the bundle's filename and type.
 */
namespace Bellanor
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Represents a package to load and reference all the assets and data needed for this package.
    /// </summary>
    [CreateAssetMenu(fileName="DataPackage", menuName="DataBuilder/DataPackage", order=2)]
    public class DataPackage : ScriptableObject
    {
        public List<DataAsset> dataAssets { get { return _dataAssets; } }
        /// <summary>
        /// Sprite capacity of each numbered bundle by index. Bundles past the end of the list reuse
        /// the last listed value, and an empty list means no limit.
        /// </summary>
        public List<int> assetPerBundleNumber = new List<int>();

        private List<DataAsset> _dataAssets = new List<DataAsset>();
        public List<DataBundle> dataBundles = new List<DataBundle>();
        public string packageName;
        public LoadingQuality quality;
        public LoadingBundle.BundleType bundleType = LoadingBundle.BundleType.Dynamic;

        public void UpdateDataBundles()
        {
            // Cleared first, so with no assets the package ends with no bundles and no atlas tags
            // are touched.
            dataBundles.Clear();

            if (_dataAssets.Count == 0)
                return;

            // Sorting makes the split depend only on load levels and names, and means the first
            // asset placed in a numbered bundle has that bundle's lowest load level.
            _dataAssets.Sort((DataAsset l, DataAsset r) =>
            {
                if (l.loadLevel != r.loadLevel)
                    return l.loadLevel.CompareTo(r.loadLevel);
                return l.name.CompareTo(r.name);
            });

            List<DataAsset> handledAssets = new List<DataAsset>();
            Dictionary<string, DataBundle> specificBundles = new Dictionary<string, DataBundle>();

            foreach (var dataAsset in _dataAssets)
            {
                if (dataAsset.specificBundle != null)
                {
                    DataBundle bundle;
                    // Each distinct specificBundle name gets one bundle, created the first time
                    // the name is seen and appended to dataBundles in that order.
                    if (!specificBundles.TryGetValue(dataAsset.specificBundle, out bundle))
                    {
                        bundle = new DataBundle(this,dataAsset.specificBundle);
                        specificBundles.Add(dataAsset.specificBundle, bundle);
                        dataBundles.Add(bundle);
                        bundle.loadLevel = dataAsset.loadLevel;
                    }
                    
                    if (dataAsset.loadLevel < bundle.loadLevel)
                    {
                        bundle.loadLevel = dataAsset.loadLevel;
                    }

                    bundle.dataAssets.Add(dataAsset);
                }
                else
                {
                    handledAssets.Add(dataAsset);
                }
            }

            int bundleNumber = 0;

            if (handledAssets.Count != 0)
            {
                // Numbered bundles are named packageName plus a two-digit index, e.g. package "ui"
                // gives "ui_00" and "ui_01".
                DataBundle currentBundle = new DataBundle(this, string.Format("{0}_{1:D2}", packageName, bundleNumber));
                currentBundle.loadLevel = handledAssets[0].loadLevel;
                dataBundles.Add(currentBundle);

                int maxAssetWithinBundle = assetPerBundleNumber.Count > 0 ? assetPerBundleNumber[0] : int.MaxValue;
                int assetPerBundle = 0;
                int assetLoop = 0;

                for (; assetLoop < handledAssets.Count; assetLoop++)
                {
                    // A bundle is closed only when the next asset arrives, and only sprites count.
                    // With capacities [2, 3] and assets sprite, sprite, non-sprite, the two
                    // sprites fill "_00" to 2, so the non-sprite opens "_01" and leaves its count
                    // at 0. A capacity of 0 triggers this before anything is added.
                    if (assetPerBundle == maxAssetWithinBundle)
                    {
                        bundleNumber++;
                        currentBundle = new DataBundle(this, string.Format("{0}_{1:D2}", packageName, bundleNumber));
                        currentBundle.loadLevel = handledAssets[assetLoop].loadLevel;
                        dataBundles.Add(currentBundle);
                        if (bundleNumber < assetPerBundleNumber.Count)
                        {
                            maxAssetWithinBundle = assetPerBundleNumber[bundleNumber];
                        }
                        assetPerBundle = 0;
                    }

                    var asset = handledAssets[assetLoop];

                    currentBundle.dataAssets.Add(asset);

                    if (asset.type == typeof(Sprite))
                    {
                        assetPerBundle++;
                    }
                }
            }

            foreach (DataBundle bundle in dataBundles)
            {
                foreach (DataAsset dataAsset in bundle.dataAssets)
                {
                    // Assets named "invisible" or not using an atlas get an empty tag.
                    if (dataAsset.useAtlas && dataAsset.name != "invisible")
                    {
                        if (bundle.bundleType == LoadingBundle.BundleType.Dynamic)
                            dataAsset.SetAtlasTag(bundle.filename);
                        else
                        {
                            // In a non-dynamic bundle, only assets tied to a specific bundle or a
                            // custom package use their own bundle's atlas; the rest share
                            // "Static".
                            if (dataAsset.specificBundle != null || dataAsset.customDataPackage != null)
                                dataAsset.SetAtlasTag(bundle.filename);
                            else
                                dataAsset.SetAtlasTag("Static");
                        }
                    }
                    else
                    {
                        dataAsset.SetAtlasTag(string.Empty);
                    }
                }
            }
        }
    }
}
