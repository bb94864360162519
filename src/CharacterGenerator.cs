/*
 * Builds a character's look at runtime from an equipment choice. It loads a JSON list of element
 * types from Resources. For each type it looks up the equipped id, instantiates the matching
 * prefab, and sorts that prefab's materials, submeshes and bone transforms into three groups:
 * Weapon, Offhand and all other types. It then destroys the instance and rebuilds three
 * SkinnedMeshRenderers from the groups: the root's own and those on its "Weapon" and "Offhand"
 * children. InitConfigs, which Start calls, must run before Gerenate because Generate reads
 * elementsConfig.
 */
using System.Collections.Generic;
using LitJson;

using UnityEngine;

//////////////////////////////////////////////////////////////////
//原理：Renderer设置为Character的子对象
//把被装备元素的mesh和材质添加到对应列表
//把被装备元素的骨骼添加到对应列表
//更新Character的mesh、材质、骨骼
//////////////////////////////////////////////////////////////////

public class CharacterGenerator : MonoBehaviour
{
    /// <summary>
    /// Parsed JSON whose keys are the element types, in the order they are combined; filled by
    /// InitConfigs.
    /// </summary>
    private JsonData elementsConfig;
    /// <summary>默认人物</summary>
    private GameObject characterObj;
    /// <summary>元素预设路径</summary>
    private string prefPath = "Character/";
    /// <summary>渲染的目标</summary>
    public string currentCharacter = "Character";
    /// <summary>颜色</summary>
    public Color color = Color.white;

    // Use this for initialization
    void Start()
    {
        InitConfigs();
    }

    public void InitConfigs()
    {
        // With the defaults the config is loaded from "Character/Character".
        TextAsset textAsset = Resources.Load<TextAsset>(prefPath + currentCharacter);
        elementsConfig = JsonMapper.ToObject(textAsset.ToString());
    }

    /// <summary>
    /// Rebuilds this GameObject's renderers from equipment JSON that maps each element type to an
    /// equipped id.
    /// </summary>
    public void Gerenate(JsonData equipmentConfig)
    {
        Generate(gameObject, equipmentConfig);
    }

    private GameObject Generate(GameObject root, JsonData equipmentConfig)
    {
        #region 角色材质相关
        List<CombineInstance> combineList;
        List<Material> materialList;
        List<Transform> boneList;
        SkinnedMeshRenderer smr;

        // Taken before any element is instantiated, so bones are looked up only in the root's own
        // hierarchy.
        Transform[] tfs = root.GetComponentsInChildren<Transform>();

        combineList = new List<CombineInstance>();
        materialList = new List<Material>();
        boneList = new List<Transform>();

        smr = root.GetComponent<SkinnedMeshRenderer>();
        #endregion

        #region 武器材质相关
        List<CombineInstance> combineList1;
        List<Material> materialList1;
        List<Transform> boneList1;
        SkinnedMeshRenderer smr1;

        combineList1 = new List<CombineInstance>();
        materialList1 = new List<Material>();
        boneList1 = new List<Transform>();

        smr1 = root.transform.FindChild("Weapon").GetComponent<SkinnedMeshRenderer>();
        #endregion

        #region 副手材质相关
        List<CombineInstance> combineList2;
        List<Material> materialList2;
        List<Transform> boneList2;
        SkinnedMeshRenderer smr2;

        combineList2 = new List<CombineInstance>();
        materialList2 = new List<Material>();
        boneList2 = new List<Transform>();

        smr2 = root.transform.FindChild("Offhand").GetComponent<SkinnedMeshRenderer>();
        #endregion

        // Iteration follows elementsConfig's key order, which fixes the order of submeshes and
        // materials within each group.
        for (int i = 0; i < elementsConfig.Count; i++)
        {
            string type = elementsConfig.GetKeyByIndex(i);
            // A null or empty id skips this type.
            string id = (string)equipmentConfig[type];

            if (string.IsNullOrEmpty(id))
            {
                Debug.LogWarning( "Skipping characterElement " + type + " because not equipped.");
                continue;
            }

            //生成装备
            GameObject c = LoadCharacterElementPref(type, id);
            // A type whose prefab is missing is skipped as well.
            if (c == null)
                continue;

            SkinnedMeshRenderer cr = (SkinnedMeshRenderer)c.GetComponent<Renderer>();

            foreach (Material material in cr.materials)
                material.name = type;

            //收集material，相同类型放一起(需要保证不同类型的顺序!)
            if (type == "Weapon")
                materialList1.AddRange(cr.materials);
            else if (type == "Offhand")
                materialList2.AddRange(cr.materials);
            else
                materialList.AddRange(cr.materials);

            //处理mesh
            for (int j = 0; j < cr.sharedMesh.subMeshCount; ++j)
            {
                // One CombineInstance per submesh keeps each source submesh separate, so it lines
                // up with the material at the same index in its group's list.
                CombineInstance ci = new CombineInstance();
                ci.mesh = cr.sharedMesh;
                ci.subMeshIndex = j;

                //收集combine，相同类型放一起(需要保证不同类型的顺序!)
                if (type == "Weapon")
                    combineList1.Add(ci);
                else if(type == "Offhand")
                    combineList2.Add(ci);
                else
                    combineList.Add(ci);
            }

            //处理bone
            ElementBoneData ec = c.GetComponent<ElementBoneData>();
            // Each bone name is resolved to the first transform under the root with that name; a
            // name with no match adds nothing to the list.
            string[] boneNames = ec.boneNames;
            foreach (string boneName in boneNames)
            {
                foreach (Transform tf in tfs)
                {
                    if (tf.name == boneName)
                    {
                        if (type == "Weapon")
                            boneList1.Add(tf);
                        else if (type == "Offhand")
                            boneList2.Add(tf);
                        else
                            boneList.Add(tf);
                        // Stopping at the first match keeps a duplicated name under the root from
                        // adding a second bone.
                        break;
                    }
                }
            }
            // The instance only supplies the mesh, materials and bone names; Destroy takes effect
            // at the end of the frame.
            Destroy(c);
        }

        //生成 character material
        smr.sharedMesh = new Mesh();
        // The two false flags keep submeshes separate and ignore transforms, so vertices stay as
        // they are in the source meshes.
        smr.sharedMesh.CombineMeshes(combineList.ToArray(), false, false);
        // Bones are assigned in the order they were collected from each element's boneNames.
        smr.bones = boneList.ToArray();
        smr.materials = materialList.ToArray();
        // Reading materials returns the renderer's own instances, so tinting with color leaves the
        // source assets unchanged.
        foreach (Material material in smr.materials)
            material.color = color;
        
        //生成 weapon material
        smr1.sharedMesh = new Mesh();
        // Uses only Weapon-type elements; with none equipped, the lists are empty and the child
        // gets an empty mesh.
        smr1.sharedMesh.CombineMeshes(combineList1.ToArray(), false, false);
        smr1.bones = boneList1.ToArray();
        smr1.materials = materialList1.ToArray();
        foreach (Material material in smr1.materials)
            material.color = color;

        //生成 offhand material
        smr2.sharedMesh = new Mesh();
        // Same rebuild for the Offhand child from Offhand-type elements.
        smr2.sharedMesh.CombineMeshes(combineList2.ToArray(), false, false);
        smr2.bones = boneList2.ToArray();
        smr2.materials = materialList2.ToArray();
        foreach (Material material in smr2.materials)
            material.color = color;

        // Returns the root that was passed in; Gerenate ignores this value.
        return root;
    }

    private GameObject LoadCharacterElementPref(string element, string id)
    {
        // For example, element "Weapon" with id "1" loads "Character/Weapon_1".
        GameObject pref = Resources.Load(prefPath + string.Empty + element + "_" + id) as GameObject;
        if (pref == null)
            return null;

        // Returns a new instance that is not parented to anything; Generate destroys it after use.
        GameObject go = Instantiate(pref) as GameObject;
        return go;
    }
    

    // Update is called once per frame
    void Update()
    {
    }
}
