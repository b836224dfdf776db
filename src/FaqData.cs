/*
 * An asset holding FAQ content as a list of categories. Each category has a multiline title and an
 * ordered list of parts, and each part carries a type, a title, a body, a tag and link button
 * data. Question is the only part type declared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu()]
public class FaqData : ScriptableObject
{
    [Serializable]
    public class Category
    {
        [Multiline]
        public string _title;
        public List<SectionPart> _parts = new List<SectionPart>();
    }

    [Serializable]
    public class SectionPart
    {
        public enum PartType
        {
            Question,
        }
        public PartType _type;

        [Multiline]
        public string _title;
        [Multiline]
        public string _body;
        public string _tag;
        public List<LinkButton.Data> _links = new List<LinkButton.Data>();
    }

    public List<Category> _categories = new List<Category>();
}
