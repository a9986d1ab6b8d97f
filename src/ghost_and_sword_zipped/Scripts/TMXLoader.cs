/*
 * Reads a Tiled .tmx map from Resources into Layer2D objects, one per layer element in file order.
 * The map's width and height size every layer, and the MapTitle property is copied into each. Each
 * layer's CSV data fills it row by row from the top left. Every Load replaces the layers of the
 * one before.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Resources内のTiledマップ(.tmx、CSVレイヤー)を読み込む。
/// </summary>
public class TMXLoader
{
    private List<Layer2D> layers = new List<Layer2D>();

    /// <summary>
    /// マップを読み込む。
    /// </summary>
    /// <param name="path">Resourcesからのパス(例 "Levels/109")</param>
    public void Load(string path)
    {
        TextAsset asset = Resources.Load(path) as TextAsset;
        var doc = new XmlDocument();
        // A missing or non-text resource gives null, and this line then throws.
        doc.LoadXml(asset.text);
        XmlElement map = doc.DocumentElement;
        int width = int.Parse(map.GetAttribute("width"));
        int height = int.Parse(map.GetAttribute("height"));

        // マップのプロパティからタイトルを取得
        string mapTitle = string.Empty;
        foreach (XmlNode property in map.SelectNodes("properties/property"))
        {
            var element = (XmlElement)property;
            if (element.GetAttribute("name") == "MapTitle")
            {
                // A one-line property sits in value and a multi-line one in the inner text; if
                // MapTitle appears twice, the last one wins.
                mapTitle = element.HasAttribute("value") ? element.GetAttribute("value") : element.InnerText;
            }
        }

        layers = new List<Layer2D>();
        foreach (XmlNode layerNode in map.SelectNodes("layer"))
        {
            var data = (XmlElement)layerNode.SelectSingleNode("data");

            // 左上(0,0)から1行ずつ並ぶ数値をそのままレイヤーの値にする
            string[] cells = data.InnerText.Split(new char[] { ',', '\n', '\r', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

            var layer = new Layer2D(width, height);
            layer.MapTitle = mapTitle;
            for (int i = 0; i < cells.Length; i++)
            {
                // Example: with width 4, cell 6 goes to (2, 1). Cells past width × height are
                // dropped by Set, and a layer with fewer cells keeps 0 in the rest.
                layer.Set(i % width, i / width, int.Parse(cells[i]));
            }
            layers.Add(layer);
        }
    }

    /// <summary>
    /// 読み込んだレイヤーを取得する。
    /// </summary>
    public Layer2D GetLayer(int index)
    {
        return layers[index];
    }
}
