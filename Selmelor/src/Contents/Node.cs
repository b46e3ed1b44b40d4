/*
 * Models the condition tree. Each Node holds a Value, a Parent and a lazily created child list,
 * and IsTrue evaluates the node from its children. ExpressionNode carries the raw expression text
 * and is true only for a boxed true Value, while the operator classes combine their children's
 * values or truth. NodeFactory is one shared instance that holds a prototype of each operator
 * under its Key.
 */
using System;
using System.Collections.Generic;
using Fennedor.Common;
using Fennedor.Common.Logger;
using Fennedor.Common.Context;
using Fennedor.Common.Util;

namespace Selmelor.Contents
{
   public abstract class Node : Factoryable
   {
      protected object value;
      protected Node parentNode;
      protected List<Node> childNodes;

      public abstract string Key { get; }

      /// <summary>
      /// Each override returns a new instance with no value, parent or children; ExpressionNode
      /// keeps only its expression text.
      /// </summary>
      public abstract Factoryable Clone();

      public Node()
      {
         childNodes = null;
      }
      /// <summary>
      /// The default is a logical AND: true only when there is at least one child and every child's
      /// IsTrue holds, so a childless node is false.
      /// </summary>
      public virtual bool IsTrue()
      {
         if (ChildNodes.Count > 0)
         {
            foreach (Node node in ChildNodes)
            {
               if (!node.IsTrue())
               {
                  return false;
               }
            }
            return true;
         }
         return false;
      }

      /// <summary>
      /// Throws unless overridden, and none of the classes here override it.
      /// </summary>
      public virtual void Run()
      {
         throw new NotSupportedException();
      }

      public object Value
      {
         set
         {
            this.value = value;
         }
         get
         {
            return value;
         }
      }

      public virtual bool Exists
      {
         get
         {
            return value != null;
         }
      }

      public Node Parent
      {
         set
         {
            parentNode = value;
         }
         get
         {
            return parentNode;
         }
      }

      public virtual bool IsOperator
      {
         get
         {
            return false;
         }
      }
      public virtual bool IsExpression
      {
         get
         {
            return false;
         }
      }

      /// <summary>
      /// Created on first access, so calling IsTrue on a leaf allocates an empty list.
      /// </summary>
      public List<Node> ChildNodes
      {
         get
         {
            if (childNodes == null)
            {
               childNodes = new List<Node>();
            }
            return childNodes;
         }
      }

      /// <summary>
      /// Sets the back-reference as well; the node is not removed from the child list of any
      /// earlier parent.
      /// </summary>
      public void Add(Node node)
      {
         ChildNodes.Add(node);
         node.Parent = this;
      }
   }

   public class Root : Node
   {
      public Root() : base()
      { }

      public override string Key { get { return "root"; } }

      public override Factoryable Clone()
      {
         return new Root();
      }
   }

   public class Group : Node
   {
      public Group() : base()
      {}

      public override string Key
      {
         get
         {
            return "group";
         }
      }
      public override Factoryable Clone()
      {
         return new Group();
      }
   }

   public class ExpressionNode : Node
   {
      private string expression;
      public ExpressionNode(string expression) : base()
      {
         this.expression = expression;
      }
      public string Expression
      {
         get
         {
            return expression;
         }
      }
      /// <summary>
      /// A Value whose string form equals the expression text counts as absent. For expression "x",
      /// Value "x" gives false and Value "y" gives true.
      /// </summary>
      public override bool Exists
      {
         get
         {
            return value != null && value.ToString() != expression;
         }
      }

      /// <summary>
      /// Only a boxed bool true counts; the string "true" or the number 1 gives false.
      /// </summary>
      public override bool IsTrue()
      {
         if (value == null)
         {
            return false;
         }
         if (value is Boolean && (bool)value)
         {
            return true;
         }
         return false;
      }
      public override string Key
      {
         get
         {
            return "expr";
         }
      }
      public override Factoryable Clone()
      {
         return new ExpressionNode(expression);
      }
   }

   public abstract class OperatorNode : Node
   {
      public OperatorNode() : base()
      {}

      public override bool IsOperator
      {
         get
         {
            return true;
         }
      }
   }
  
   public class OperatorNot : OperatorNode
   {
      public OperatorNot() : base()
      {}
      public override string Key
      {
         get
         {
            return "not";
         }
      }
      /// <summary>
      /// Non-operator children are skipped, and only the last operator child's result is kept and
      /// negated. With children but no operator among them the result is true; with no children it
      /// is false.
      /// </summary>
      public override bool IsTrue()
      {
         if (ChildNodes.Count > 0)
         {
            bool retValue = false;
            foreach (Node node in ChildNodes)
            {
               if (node.IsOperator)
                  retValue = node.IsTrue();
            }
            return !retValue;
         }
         return false;
      }
      public override Factoryable Clone()
      {
         return new OperatorNot();
      }
   }

   public class OperatorEquals : OperatorNode
   {
      public OperatorEquals() : base()
      { }
      public override string Key
      {
         get
         {
            return "eq";
         }
      }
      /// <summary>
      /// With one child the result is false for a null Value or for one whose lower-cased string is
      /// "false", "" or "0", and true otherwise: "False" gives false, "no" gives true. With two
      /// children StringUtil.Equals compares both Values. Three or more children give false.
      /// </summary>
      public override bool IsTrue()
      {
         if (ChildNodes.Count > 0)
         {
            if (ChildNodes.Count == 1)
            {
               object firstValue = ChildNodes[0].Value;
 
               if (firstValue == null)
               {
                  return false;
               }
               switch (firstValue.ToString().ToLower())
               {
                  case "false":
                  case "":
                  case "0":
                     return false;
               }
               return true;
            }
            else if (ChildNodes.Count == 2)
            {
               return StringUtil.Equals(ChildNodes[0].Value, ChildNodes[1].Value);
            }
         }
         return false;
      }
      public override Factoryable Clone()
      {
         return new OperatorEquals();
      }
   }

   public class OperatorExists : OperatorNode
   {
      public OperatorExists() : base()
      {}
      public override string Key
      {
         get
         {
            return "exists";
         }
      }
      /// <summary>
      /// True as soon as any child reports Exists; for ExpressionNode children, a Value equal to
      /// the expression text does not count.
      /// </summary>
      public override bool IsTrue()
      {
         if (ChildNodes.Count > 0)
         {
            foreach (Node node in ChildNodes)
            {
               if (node.Exists)
                  return true;
            }
            return false;
         }
         return false;
      }
      public override Factoryable Clone()
      {
         return new OperatorExists();
      }
   }

   public class NodeFactory : FennedorFactory
   {
      /// <summary>
      /// Registers the three operator prototypes under "eq", "not" and "exists";
      /// ConditionParser.GetNode passes each trimmed word to this factory's Create.
      /// </summary>
      private NodeFactory() : base()
      {
         Node operatorNode = new OperatorEquals();
         this.Add(operatorNode.Key, operatorNode);
         operatorNode = new OperatorNot();
         this.Add(operatorNode.Key, operatorNode);
         operatorNode = new OperatorExists();
         this.Add(operatorNode.Key, operatorNode);
      }

      /// <summary>
      /// The single shared instance, built when the class is first used.
      /// </summary>
      public static NodeFactory nodeFactory = new NodeFactory();
   }
}
