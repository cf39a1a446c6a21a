/*
 * Fixed sample data: a view model whose constructor fills a list of two TestObject items, each
 * with a name, a description and a decimal value.
 */
using System.Collections.Generic;

namespace Melrivex.Views._TESTS
{
    public class TestViewModel
    {
        private List<TestObject> myData;
        public TestViewModel()
        {
            myData = new List<TestObject>()
            {
                new TestObject()
                {
                    Name = "Big Bro Pty Ltd",
                    Description = "one big company",
                    Value = 300m
                },
                new TestObject()
                {
                    Name = "Little Bro Pty Ltd",
                    Description = "one little itty bitty business",
                    Value = 550m
                }
            };
        }
        /// <summary>
        /// Returns the same list instance, so changes made by callers are visible through it.
        /// </summary>
        public List<TestObject> MyData
        {
            get
            {
                return this.myData;
            }
        }
    }

    public class TestObject
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public decimal Value { get; set; }
    }
}
