/*
 * A generic undirected graph that adds nothing twice: nodes are looked up by the data's default
 * equality and edges by their two endpoints in either order, and each is created only when absent.
 * Both lookups scan the whole list.
 */
using System.Collections.Generic;
using System.Linq;

namespace MelsaTor
{
    public class Graph<T>
    {
        public class Node
        {
            public T data;
        }

        public class Edge
        {
            public Node a;
            public Node b;
        }

        public List<Node> nodes = new List<Node>();
        public List<Edge> edges = new List<Edge>();

        public Node FindOrGenerateNode(T data)
        {
            var result = nodes.FirstOrDefault(n => EqualityComparer<T>.Default.Equals(n.data, data));
            if (result == null)
            {
                result = new Node { data = data };
                nodes.Add(result);
            }
            return result;
        }

        public Edge FindOrGenerateEdge(Node a, Node b)
        {
            // (a,b) and (b,a) find the same edge; the nodes themselves are compared by reference.
            var result = edges.FirstOrDefault(e => (e.a == a && e.b == b) || (e.a == b && e.b == a));
            if (result == null)
            {
                result = new Edge { a = a, b = b };
                edges.Add(result);
            }
            return result;
        }
    }
}
