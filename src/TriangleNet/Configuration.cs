/*
 * Holds factories for geometric predicates and triangle pools; the one-argument constructor fills
 * in a factory that creates a new TrianglePool each time it is invoked.
 */
using System;
using TriangleNet.Geometry;
using TriangleNet.Meshing;
using TriangleNet.Topology;

namespace TriangleNet
{
	public class Configuration
	{
		public Configuration(Func<IPredicates> predicates)
			: this(predicates, () => new TrianglePool())
		{
		}

		public Configuration(Func<IPredicates> predicates, Func<TrianglePool> trianglePool)
		{
			Predicates = predicates;
			TrianglePool = trianglePool;
		}

		public Func<IPredicates> Predicates { get; set; }

		public Func<TrianglePool> TrianglePool { get; set; }
	}
}
