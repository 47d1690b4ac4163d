/*
 * Reads and writes lease orders together with their detail rows through BLToolkit, keeping each
 * order's Details collection in step with the database. Reads load the orders first and then
 * attach details. For lists, details are fetched per client and linked through MapResultSet
 * relations; for a single order, they are fetched by order id and wired by hand. Writes save the
 * order row, then insert new details and update dirty ones, then accept changes. Deletes remove
 * details before the order.
 */
using System.Collections.Generic;
using System.Linq;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Procat;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using BLToolkit.Data.Linq;
using BLToolkit.Mapping;



namespace Belvinix.Core.Data.Access
{
    public abstract class OrderAccessor: StockDataAccess<LeaseOrder, OrderAccessor>
    {
        public abstract class DetailAccessor : StockDataAccess<OrderDetail, DetailAccessor>
        {
            static readonly CategoryAccessor _categoryAccessor = CategoryAccessor.CreateInstance();

            public List<OrderDetail> SelectDetailsForOrder(DbManager db, int orderId)
            {
                // Details are matched on Owner.Id, the id of the owning order.
                return db.GetTable<OrderDetail>().Where(_ => _.Owner.Id == orderId).ToList();
            }

            public List<OrderDetail> SelectDetailsForClient(int clientId, bool nonReturnedOnly = false)
            {
                // Passes the DbManager overload below, with the same arguments, to Exec.
                return this.Exec(SelectDetailsForClient, clientId, nonReturnedOnly);
            }

            public List<OrderDetail> SelectDetailsForClient(DbManager db, int clientId, bool nonReturnedOnly = false)
            {
                // When nonReturnedOnly is set, only details whose ReturnTime is null are kept.
                var query = DetailsByClientQuery(db, clientId);
                if (nonReturnedOnly)
                {
                    query = query.Where(_ => _.ReturnTime == null);
                }
                return query.ToList();
            }

            /// <summary>
            /// Joins details to orders so that they can be filtered by the order's SuperAccountId.
            /// The result stays an IQueryable, so callers can add filters before it runs.
            /// </summary>
            public static IQueryable<OrderDetail> DetailsByClientQuery(DbManager db, int clientId)
            {
                return
                    from od in db.GetTable<OrderDetail>()
                    join o in db.GetTable<LeaseOrder>() on od.Owner.Id equals o.Id
                    where o.SuperAccountId == clientId
                    select od;
            }

        }

        public override List<LeaseOrder> SelectAll(DbManager db)
        {
            List<LeaseOrder> orders = base.SelectAll(db);
            DoUploadInternal(db, orders);

            return orders;
        }

        public override LeaseOrder SelectByKey(DbManager db, int id)
        {
            var order = base.SelectByKey(db, id);
            // Details are attached only when the order exists; a null result is returned as is.
            if (order != null)
            {
                DoUploadInternal(db, order);
            }
            return order;
        }

        public override int Insert(DbManager db, LeaseOrder newObj)
        {
            var result = this.InsertIndentity(db, newObj);
            // The order row is written before its details, and the insert result is returned
            // unchanged.
            ProcessDetails(db, newObj);

            // Accepting changes after ProcessDetails leaves the order clean only once its details
            // are saved too.
            newObj.AcceptChanges();
            
            return result;
        }

        public override int Update(DbManager db, LeaseOrder obj)
        {
            var result = base.Update(db,obj);
            ProcessDetails(db, obj);

            obj.AcceptChanges();

            return result;
        }

        public override int Delete(DbManager db, LeaseOrder obj)
        {
            // Details go first because they refer to the order through Owner.Id.
            DeleteDetails(db, obj);
            return base.Delete(db, obj);
        }

        static void DeleteDetails(DbManager db, LeaseOrder order)
        {
            db.GetTable<OrderDetail>().Where(_ => _.Owner.Id == order.Id).Delete();
        }

        static void ProcessDetails(DbManager db, LeaseOrder order)
        {
            // NewItems are inserted first; the loop below then updates every detail marked dirty.
            foreach (OrderDetail detail in (order.Details).NewItems)
            {
                _detailAccessor.Insert(db, detail);
            }
            foreach (OrderDetail detail in order.Details) //что бы пришло в смешанное состояние, надо перебрать все объекты
            {
                if (detail.IsDirty)
                {
                    _detailAccessor.Update(db, detail);
                }
            }

            // Clearing change tracking keeps a later Update from inserting the same NewItems
            // again.
            order.Details.AcceptChanges();


        }
        /// <summary>
        /// Загружить детали для заказов
        /// </summary>
        protected void DoUploadInternal(DbManager db, List<LeaseOrder> orders)
        {

            // Groups orders by SuperAccountId so that each client needs one detail query; five
            // orders for two clients give two queries.
            var dictClients = from v in orders
                              group v by v.SuperAccountId
                                  into g
                                  select new { Key = g.Key, Orders=g.ToList()};

            var detailAccessor = _detailAccessor;

            foreach (var clientGroup in dictClients)
            {
                // Passing false fetches returned details too.
                var details = detailAccessor.SelectDetailsForClient(db, clientGroup.Key,false);

                var orderDetailResultSet = new MapResultSet(typeof(OrderDetail), details);
                var orderResultSet = new MapResultSet(typeof(LeaseOrder), clientGroup.Orders);

                // The detail's LeaseOrderId is matched to the order's OrderId to fill Owner, and
                // the reverse relation fills Details.
                orderDetailResultSet.AddRelation(orderResultSet, "LeaseOrderId", "OrderId", "Owner");
                orderResultSet.AddRelation(orderDetailResultSet, "OrderId", "LeaseOrderId", "Details");

                db.MappingSchema.MapResultSets(orderDetailResultSet, orderResultSet);
            }
        }

        protected void DoUploadInternal(DbManager db, LeaseOrder obj)
        {
            var order = obj;
            // The fill runs between BeginMapping and EndMapping, and AcceptChanges keeps the
            // loaded details from counting as new items in a later Update.
            var initContext = new BLToolkit.Reflection.InitContext {MappingSchema = db.MappingSchema};

            var details = _detailAccessor.SelectDetailsForOrder(db, order.Id);

            order.BeginMapping(initContext);
            details.ForEach(d =>
                {
                    order.Details.Add(d);
                    d.Owner = order;
                }
            );
            order.Details.AcceptChanges();
            order.EndMapping(initContext);
        }

        /// <summary>
        /// A single static instance serves every detail read and write in this class.
        /// </summary>
        static readonly DetailAccessor _detailAccessor = DetailAccessor.CreateInstance();

        #region Переопределенные методы выборка
        public List<LeaseOrder> SelectAll(int clientId)
        {
            return this.Exec(SelectAll, clientId);
        }

        private List<LeaseOrder> SelectAll(DbManager db, int clientId)
        {
            // Filters orders by client, then attaches their details through the grouped loader.
            var items = db.GetTable<LeaseOrder>().Where(_ => _.SuperAccountId == clientId).ToList();
            DoUploadInternal(db, items);
            return items;
        }
        #endregion
    }
}
