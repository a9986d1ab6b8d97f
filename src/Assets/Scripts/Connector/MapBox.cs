/*
 * Spawns one map image prefab at the origin, chosen by a map number offset by 101, and tags it
 * "destroy", unless UtilManager's hide_map_image flag is set.
 */
using UnityEngine;

/// <summary>
/// マップ加工用Scriptクラス
/// </summary>
public class MapBox : SingletonMonoBehaviour<MapBox> {

    //マップIMGPrefab配列
    public GameObject[] mapImagePrefab;

    //マップ素材IMGPrefab配列
    public GameObject[] mapPartsImagePrefab;

    //----------------------------------------------------
    // マップ素材に共通で使用するメソッド群                    
    //----------------------------------------------------

    ///マップIMG作成処理
    public void LoadMapImage(int i)
    {
        // マップIMG表示処理        
        if (UtilManager.Instance.hide_map_image == true)
        {
            return;
        }

        // Map number 101 selects element 0 and 102 selects element 1; a number below 101 or past
        // the array end throws.
        GameObject objectMapImage = Instantiate(mapImagePrefab[i - 101], Vector3.zero, Quaternion.identity);
        objectMapImage.tag = "destroy";
    }

}
