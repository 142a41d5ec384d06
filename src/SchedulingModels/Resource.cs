/*
 * Describes a resource by id, capacity and name; the shorter constructors fill in defaults, and
 * ToString joins all three.
 */
namespace SchedulingWithAlternatives.SchedulingModels
{
    class Resource : IResource
    {
        /// <summary>
        /// Chains to id -1 and capacity 0, so Name becomes "-1".
        /// </summary>
        public Resource() : this(-1, 0) { }

        public Resource(int id, int capacity) : this(id, capacity, id.ToString()) { }

        public Resource(int id, int capacity, string name)
        {
            this.Id = id;
            this.Capacity = capacity;
            this.Name = name;
        }

        public int Id { get; protected set; }

        public int Capacity { get; protected set; }

        public string Name { get; protected set; }

        public override string ToString()
        {
            return "Id: " + this.Id.ToString() + "; Name: " + this.Name + "; capacity: " + this.Capacity.ToString();
        }
    }
}
