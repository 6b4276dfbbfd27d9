/*
 * Serializable pair of an id and a remote URL.
 */
using System;

[Serializable]
public class TestModelGalleryItem
{
    public string Id;
    public string RemoteUrl;
}
