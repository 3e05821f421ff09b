// The shapes of handler results that a decompiler left as generic classes of anonymous types; their JSON
// names are those of the sibling handlers' anonymous objects.

/// <summary>A grid page: { total, rows }.</summary>
public class d<T1, T2>
{
    public d(T1 total, T2 rows)
    {
        this.total = total;
        this.rows = rows;
    }

    public T1 total { get; private set; }
    public T2 rows { get; private set; }
}

/// <summary>A lookup list: { list }.</summary>
public class ao<T>
{
    public ao(T list)
    {
        this.list = list;
    }

    public T list { get; private set; }
}

/// <summary>A document with its lines: { main, detail, dtTgq }.</summary>
public class ar<T1, T2, T3>
{
    public ar(T1 main, T2 detail, T3 dtTgq)
    {
        this.main = main;
        this.detail = detail;
        this.dtTgq = dtTgq;
    }

    public T1 main { get; private set; }
    public T2 detail { get; private set; }
    public T3 dtTgq { get; private set; }
}
