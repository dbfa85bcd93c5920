namespace LorsaRix.MelveRio
{
    public enum NameIdType { None, Calendar }

    /// <summary>
    /// A name shown to the user with the id behind it; two instances with the same name and id are equal
    /// </summary>
    public class NameId<T>
    {
        public string Name { get; }
        public T Id { get; }

        public NameId(string name, T id)
        {
            Name = name;
            Id = id;
        }

        public override bool Equals(object obj) => obj is NameId<T> o && o.Name == Name && Equals(o.Id, Id);

        public override int GetHashCode() => (Name, Id).GetHashCode();

        public override string ToString() => Name;
    }

    public class NameId : NameId<string>
    {
        public NameIdType Type { get; }

        public NameId(string name, string id, NameIdType type = NameIdType.None) : base(name, id)
        {
            Type = type;
        }
    }
}
