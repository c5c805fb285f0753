/*
 * Checks how the disk tree folds a folder's children. Items below the size minimum are merged into
 * one aggregate node placed after the named ones, and a zero-size folder holding no items adds
 * neither a node nor an aggregate.
 */
using QuasaLor.Core.Disk;
using QuasaLor.Platform.Disk;

namespace QuasaLor.Tests;

public class DiskTreeFoldTests
{
    [Fact]
    public void ItemsUnderTheMinimumFoldIntoOneNodeAtTheEnd()
    {
        DiskNode[] items =
        [
            new(@"C:\Data\small.txt", "small.txt", 10, false),
            new(@"C:\Data\Big", "Big", 5_000, true, itemCount: 40),
            new(@"C:\Data\Tiny", "Tiny", 300, true, itemCount: 7),
            new(@"C:\Data\movie.mkv", "movie.mkv", 2_000, false),
        ];

        // With a minimum of 1,000, small.txt (10) and Tiny (300) fall below it, while Big and
        // movie.mkv stay as named nodes ahead of the fold.
        var children = DiskTreeScanner.Fold(@"C:\Data", items, 1_000, smallCount: 3, smallSize: 90);

        Assert.Equal([@"C:\Data\Big", @"C:\Data\movie.mkv"], children.Take(2).Select(node => node.Path));
        // The aggregate's size adds the smallSize passed in to the two small items: 90 + 10 + 300
        // = 400.
        var rest = children[^1];
        Assert.True(rest.IsAggregate);
        // Three counted files, the small file and the seven inside the small folder.
        Assert.Equal((11, 400L), (rest.ItemCount, rest.Size));
        // The aggregate gets a path of its own inside C:\Data that matches none of the real items.
        Assert.True(DiskNode.IsInside(rest.Path, @"C:\Data"));
        Assert.DoesNotContain(items, item => item.Path == rest.Path);
    }

    [Fact]
    public void NothingSmallMeansNoFoldedNode()
    {
        DiskNode[] items = [new(@"D:\a.iso", "a.iso", 5_000, false), new(@"D:\Empty", "Empty", 0, true, itemCount: 0)];

        // The Empty folder, with size 0 and no items, is absent from the children, and no
        // aggregate is made for it.
        var children = DiskTreeScanner.Fold(@"D:\", items, 1_000);

        Assert.Equal([@"D:\a.iso"], children.Select(node => node.Path));
    }
}
