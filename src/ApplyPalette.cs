/*
 * Recolours parts of this object from the current palette: each entry in fields pairs a palette
 * colour name with a slash-separated path, and Gather turns each path into closures that write
 * that colour. The first path segment picks the target: material0 means a colour property on the
 * material of the Renderer, CanvasRenderer or Graphic, Camera means the background colour, and any
 * other value names a Behaviour type whose members are walked by reflection through
 * GatherFromObject and GatherFromMember. TryInit needs the palette singleton to be ready. It
 * prunes unknown colour names, builds the closures, subscribes RevealTrueColors to palette changes
 * and applies the colours at once.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class ApplyPalette : MonoBehaviour
{
	/// <summary>
	/// Clean removes entries whose colourName the palette definition lacks, and TryInit may append
	/// a selectedColor copy, so the list can change at runtime.
	/// </summary>
	[HideInInspector]
	public List<ColorPropertyPath> fields = new List<ColorPropertyPath>();

	/// <summary>
	/// Holds the path currently being gathered, so the not-implemented error can name it.
	/// </summary>
	string debugPath = "";
	/// <summary>
	/// Rebuilt by Gather and run in order by RevealTrueColors; one entry can add several closures,
	/// e.g. material0 on an object with both a CanvasRenderer and a Graphic adds two.
	/// </summary>
	List<ApplyColorDelegate> applyColorDelegates = new List<ApplyColorDelegate>();
	delegate void ApplyColorDelegate();
	/// <summary>
	/// The renderer's own material instance that Gather made, destroyed with this component.
	/// </summary>
	Material rendererMaterial;

	/// <summary>
	/// Fraction removed from each RGB channel: 0 keeps the palette colour, 0.25 turns a channel of
	/// 0.8 into 0.6, and 1 gives black.
	/// </summary>
	[Range(0f,1f)]
	public float darkenMultiplier;

	/// <summary>
	/// Lets Start know whether Awake already succeeded, and lets TryInit remove its earlier
	/// subscription so the handler is never added twice.
	/// </summary>
	bool initialized;

	/// <summary>
	/// Palette-change handler that runs every gathered closure unless DoMagic returns false.
	/// </summary>
	internal void RevealTrueColors()
	{
		// A destroyed Unity object compares false but can still receive the event, so it
		// unsubscribes instead of touching destroyed components.
		if (!this)
		{
			OnDestroy();
			return;
		}

		if (!DoMagic())
		{
			return;
		}

		foreach (var del in applyColorDelegates)
		{
			del();
		}
	}

	/// <summary>
	/// Nothing is written here; values are only captured into closures. Each path is split on '/',
	/// with segment 0 naming the target and segment 1 the member or shader property.
	/// </summary>
	void Gather()
	{
        applyColorDelegates.Clear();

        for (int i = 0; i < fields.Count; i++)
        {
            ColorPropertyPath applyColorData = fields.ElementAt(i);
			string colorName = applyColorData.colorName;
            debugPath = applyColorData.path;
            string[] splitPath = applyColorData.path.Split('/');

            string compType = splitPath[0];

            if(compType == "material0")
            {
                Renderer renderer = GetComponent<Renderer>();
                if(renderer)
                {
                    // Reading renderer.material gives this renderer its own material instance, and
                    // the closure captures that instance.
                    Material mat = renderer.material;
                    rendererMaterial = mat;
                    applyColorDelegates.Add(delegate
                    {
                        var col = GetColor(colorName);
                        // A property missing on the shader is skipped on every call, not rejected
                        // at gather time.
                        if(mat.HasProperty(splitPath[1]))
                        mat.SetColor(splitPath[1], mat.GetColor(splitPath[1]).setRGB(col));
                    });
                        
                }

                CanvasRenderer canvasRenderer = GetComponent<CanvasRenderer>();
                if(canvasRenderer)
                {
                    Material mat = canvasRenderer.GetMaterial();
                    if(mat)
                    {
                        applyColorDelegates.Add(delegate
                        {
                            var col = GetColor(colorName);
                            if (mat.HasProperty(splitPath[1]))
                            mat.SetColor(splitPath[1], mat.GetColor(splitPath[1]).setRGB(col));
                        });
                    }
                    
                }

                Graphic graphic = GetComponent<Graphic>();

                if(graphic)
                {
                    Material mat = graphic.material;

                    if(mat)
                    {
                        applyColorDelegates.Add(delegate
                        {
                            var col = GetColor(colorName);
                            if (mat.HasProperty(splitPath[1]))
                            mat.SetColor(splitPath[1], mat.GetColor(splitPath[1]).setRGB(col));
                        });
                    }
                }
            }
            else if (compType == "Camera")
            {
                // The camera is fetched now, so it must already be on this object when Gather
                // runs.
                Camera cam = GetComponent<Camera>();
                applyColorDelegates.Add(delegate
                {
                    var col = GetColor(colorName);
                    cam.backgroundColor = col;
                });
            }
            else
            {
                // Matches on the short class name and takes the first match; a name with no match
                // adds no closure.
                Behaviour comp = GetComponents<Behaviour>().ToList().Find(c => c.GetType().Name == compType);
                if (comp != null)
                {
                    // GetMember can return several members with one name, and each one is walked.
                    foreach (MemberInfo member in comp.GetType().GetMember(splitPath[1]))
                    {
                        GatherFromObject(1, splitPath, comp, member, colorName);
                    }
                }
            }
        }
	}


	/// <summary>
	/// Recursive step in which depth indexes the path segment that prop came from. At the last
	/// segment it adds a closure that reads the Color, passes it through setRGB with the palette
	/// colour and writes it back. With a parent property, the holder is re-read from parentObj and
	/// set back afterwards, so a struct returned by value from a getter is updated in parentObj and
	/// not just in a copy.
	/// </summary>
	void GatherFromObject(int depth, string[] path, object obj, MemberInfo prop, string colorName, MemberInfo parentProp = null, object parentObj = null)
	{
		// E.g. the path Image/color has length 2, so depth 1 finishes here.
		if (path.Length == depth + 1)
		{
			// add 1 to finish
			{
				if (prop.MemberType == MemberTypes.Property) // properties
				{			
					if(parentProp != null)
					{
						applyColorDelegates.Add(delegate
						{
							obj = (parentProp as PropertyInfo).GetValue(parentObj);

							var objPreviousCol = (Color)(prop as PropertyInfo).GetValue(obj);

							var col = GetColor(colorName);
							(prop as PropertyInfo).SetValue(obj, objPreviousCol.setRGB(col));

							(parentProp as PropertyInfo).SetValue(parentObj, obj);
						});
					}
					else
					{
						applyColorDelegates.Add(delegate
						{
							var objPreviousCol = (Color)(prop as PropertyInfo).GetValue(obj);

							var col = GetColor(colorName);
							(prop as PropertyInfo).SetValue(obj, objPreviousCol.setRGB(col));
						});
					}
				}
				else if (prop.MemberType == MemberTypes.Field) // fields
				{
					if (parentProp != null)
					{
						applyColorDelegates.Add(delegate
						{
							//update struct which is wrapped in object, from its parents parent object
							obj = (parentProp as PropertyInfo).GetValue(parentObj);

							var objPreviousCol = (Color)(prop as FieldInfo).GetValue(obj);

							var col = GetColor(colorName);
							(prop as FieldInfo).SetValue(obj, objPreviousCol.setRGB(col));

							//and wrap it in its parent object again
							(parentProp as PropertyInfo).SetValue(parentObj, obj);
						});
					}
					else
					{
						applyColorDelegates.Add(delegate
						{
							var objPreviousCol = (Color)(prop as FieldInfo).GetValue(obj);

							var col = GetColor(colorName);
							(prop as FieldInfo).SetValue(obj, objPreviousCol.setRGB(col));
						});
					}
				}
			}
		}
		else
		{
			// The member's declared type is where the next segment is looked up: a field descends
			// into GatherFromMember, and a property recurses here with itself as the parent.
			Type type = prop.MemberType == MemberTypes.Property ? (prop as PropertyInfo).PropertyType : prop.MemberType == MemberTypes.Field ? (prop as FieldInfo).FieldType : null;
            
            // go deeper
            if (prop.MemberType == MemberTypes.Field)  // fields
			{ 
				foreach (MemberInfo member2 in type.GetMember(path[depth + 1]))
				{
					GatherFromMember(depth + 1, path, obj, member2, colorName, prop, obj);
				}
			}
			else if (prop.MemberType == MemberTypes.Property)  // Properties
			{
				foreach (MemberInfo member2 in type.GetMember(path[depth + 1]))
				{
					GatherFromObject(depth + 1, path, null, member2, colorName, prop, obj);
				}
			}
		}
	}

	/// <summary>
	/// Handles segments reached through a field. The closure reads the parent field's value, writes
	/// the colour field or property inside it and stores that value back, which carries the change into a
	/// struct held in a field.
	/// </summary>
	void GatherFromMember(int depth, string[] path, object obj, MemberInfo prop, string colorName, MemberInfo parentProp, object parentObj)
	{
		if(path.Length == depth + 1)
		{
			applyColorDelegates.Add(delegate
			{
				//update struct which is wrapped in its parent object
				var parentValue = (parentProp as FieldInfo).GetValue(parentObj);

				var objPreviousCol = (Color)(prop is PropertyInfo ? (prop as PropertyInfo).GetValue(parentValue) : (prop as FieldInfo).GetValue(parentValue));

				var col = GetColor(colorName);
				if (prop is PropertyInfo)
					(prop as PropertyInfo).SetValue(parentValue, objPreviousCol.setRGB(col));
				else
					(prop as FieldInfo).SetValue(parentValue, objPreviousCol.setRGB(col));

				//and wrap it in its parent object again
				(parentProp as FieldInfo).SetValue(parentObj, parentValue);
			});
			return;
		}

		Type type = prop.MemberType == MemberTypes.Property ? (prop as PropertyInfo).PropertyType : prop.MemberType == MemberTypes.Field ? (prop as FieldInfo).FieldType : null;

		// go deeper
		if (prop.MemberType == MemberTypes.Field)  // fields
		{
			// Below this level every public instance member is visited, not only the one named by
			// the next segment.
			foreach (MemberInfo member2 in type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy))
			{
				GatherFromMember(depth + 1, path, obj, member2, colorName, prop, obj);
			}
		}
		else
		{
			// Properties under a field are not handled; the error names the path being gathered.
			Debug.LogError("not implemented: setting members of property: " + debugPath);
		}
	}

	/// <summary>
	/// Returns false when a StoryElementView on this object is disabled, leaving its colours
	/// untouched. Otherwise it stops that view's colour tween before the palette colours are
	/// written.
	/// </summary>
	bool DoMagic()
	{
		var storyView = GetComponent<StoryElementView>();
		if(storyView)
		{
			if (!storyView.enabled)
			{
				return false;
			}
			storyView.colorTween.Stop();
		}
		return true;
	}

	void Awake()
	{
		TryInit();
	}

	/// <summary>
	/// Covers the case where the palette singleton was not ready during Awake, and logs an error if
	/// it is still not ready.
	/// </summary>
	void Start() //needed when instantiating prefabs
	{
		if (!initialized)
		{
			TryInit();
		}

		if (!initialized)
		{
			Debug.LogError("Palettes singleton not loaded yet when calling Start of " + name);
		}
	}

	/// <summary>
	/// Can be called again, because an earlier subscription is removed before the new one is added.
	/// </summary>
	internal void TryInit()
	{
		if (!Palettes.isInitialized)
		{
			return;
		}

		if (initialized)
			Palettes.Instance.onCurrentPaletteChanged -= RevealTrueColors;

		Clean();

		initialized = true;

		Palettes.Instance.onCurrentPaletteChanged += RevealTrueColors;

		// A path with highlightedColor but none with selectedColor gets a copy, e.g.
		// Button/colors/highlightedColor adds Button/colors/selectedColor with the same colour
		// name.
		var highlightIndex = fields.FindIndex( p => p.path.Contains("highlightedColor"));
		var selectedIndex = fields.FindIndex(p => p.path.Contains("selectedColor"));

		if(highlightIndex >= 0 && selectedIndex < 0)
		{
			fields.Add(new ColorPropertyPath() {path = fields[highlightIndex].path.Replace("highlightedColor", "selectedColor"), colorName = fields[highlightIndex].colorName});
		}

		Gather();

		RevealTrueColors();
	}

	public void Clean()
	{
		int numRemoved = 0;
		// Walks backwards so RemoveAt does not shift entries that have not been checked yet.
		for (var i = fields.Count - 1; i >= 0; i--)
		{
			var name = fields[i].colorName;
			if (Palettes.Instance.paletteDefinition.Contains(name) == false)
			{
				numRemoved++;
				fields.RemoveAt(i);
			}
		}
		if (numRemoved > 0)
		{
			// The log names up to five levels of ancestors to locate the object.
			Debug.LogFormat("Removed {0} elements from ApplyPalette {1}/{2}/{3}/{4}/{5}: ", numRemoved, transform?.parent?.parent?.parent?.parent?.name, transform?.parent?.parent?.parent?.name, transform?.parent?.parent?.name, transform?.parent?.name, transform?.name);
		}
	}

	/// <summary>
	/// Alpha is left as the palette gives it; only RGB is scaled by 1 - darkenMultiplier.
	/// </summary>
	Color GetColor(string colorName)
	{
		var col = Palettes.Instance.GetColor(colorName);
		col.r *= (1 - darkenMultiplier);
		col.g *= (1 - darkenMultiplier);
		col.b *= (1 - darkenMultiplier);
		return col;
	}

	void OnDestroy()
	{
		// Instance is touched only when the singleton exists.
		if(Palettes.isInitialized)
			Palettes.Instance.onCurrentPaletteChanged -= RevealTrueColors;
		if (rendererMaterial)
			Destroy(rendererMaterial);
	}
}
