using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Collections.Generic;

namespace Lib
{
	/// <summary>
	/// Класс обработчик очереди - собой представляет обертку вокруг класса Queue.
	/// Добавляется функция блокировки потока при помощи ManualResetEvent для
	/// реализации удобного доступа к потоку данных.
	/// </summary>
	/// <remarks>
	/// Доступ к объектам - производится при помощи монитора - обычная блокировка,
	/// погружающая потоки, пытающиеся заблокировать заблокированный код
	/// в wait.
	/// Для создания класса нужно указать максимальный размер очереди; при
	/// фиксированной размерности вставка блокируется, пока очередь заполнена.
	/// </remarks>
	public class QueueHandle<T>
	{
        // Очередь - куда вставлять и куда выставлять.
        private Queue<T> queue;

        // Ограничение очереди по размерам.
        private int queue_capacity;

        // Учитывать ли переменную queue_capacity?
        private bool fix_capacity; // Если не учитываем, то бесконечная очередь.

        // События на блокировку и разблокировку оных.
        private ManualResetEvent wait_dequeue; // Событие перьед вытаскиванием
        // элемента из очереди.

        private ManualResetEvent wait_enqueue; // Событие перед вставлением
        // элемента в очередь.

        /// <summary>
        /// Конструктор инициализации очереди.
        /// </summary>
        /// <param name="capacity"> Изначальная размерность очереди, её потом можно
        /// не учитывать (просто растянется в процессе). </param>
        public QueueHandle(int capacity)
        {
            // With this constructor the size limit is ignored and inserts never block.
            this.queue = new Queue<T>(capacity);
            this.queue_capacity = capacity;
            this.fix_capacity = false;

            this.wait_dequeue = new ManualResetEvent(false);
            this.wait_enqueue = new ManualResetEvent(true);
        }

        /// <summary>
        /// Конструктор инициализации очереди.
        /// </summary>
        /// <param name="capacity"></param>
        /// <param name="fix_capacity_"></param>
        public QueueHandle(int capacity, bool fix_capacity_)
        {
            this.queue = new Queue<T>(capacity);
            this.queue_capacity = capacity;
            this.fix_capacity = fix_capacity_;

            this.wait_dequeue = new ManualResetEvent(false);
            // A fixed queue of size 0 starts with inserting closed; any other queue starts open.
            this.wait_enqueue = new ManualResetEvent(!fix_capacity_ ||
                queue_capacity != 0);
        }

        /// <summary>
        /// Деструктор.
        /// </summary>
        ~QueueHandle()
        {
            queue.Clear();
            wait_dequeue.Close();
            wait_enqueue.Close();
        }

        /// <summary>
        /// Вернуть количество элементов в очереди.
        /// </summary>
        /// <returns> Количество - целое и неотрицательное. </returns>
        public int Count
        {
            get
            {
                int count;

                // Блокируем очередь - не даем обращаться к её элементам.
                lock(this.queue)
                {
                   count = this.queue.Count;
                }

                return count;
            }
        }

        /// <summary>
        /// Очистить очередь.
        /// </summary>
        public void Clear()
        {
            // Блокируем очередь - не даем обращаться к её элементам.
            lock(this.queue)
            {
                this.queue.Clear();

                // An empty queue has nothing to take and room to insert, as after the constructor.
                this.wait_dequeue.Reset();
                if (!this.fix_capacity || this.queue_capacity != 0)
                    this.wait_enqueue.Set();
            }
        }

        /// <summary>
        /// Вернуть дескриптор ManualResetEvent, являющийся событием блокировки
        /// извлечения.
        /// </summary>
        public WaitHandle DequeueHandle
        {
            get { return this.wait_dequeue; }
        }

        /// <summary>
        /// Извлечь головной элемент очереди при помощи Dequeue. При длительном
        /// ожидании будет вызван InvalidOperationException. По окончанию операции
        /// разблокировать остальные методы на вставку элементов.
        /// </summary>
        /// <param name="timeout">Время ожидания в милисекундах. </param>
        /// <returns> Первый элемент очереди. </returns>
        public T Dequeue(int timeout)
        {
            // Если событие сработало - можно брать элемент из очереди.
            while (this.wait_dequeue.WaitOne(timeout, false))
            {
                T res;

                // Блокируем очередь - не даем обращаться к её элементам.
                lock(this.queue)
                {
                    // Another consumer that woke on the same signal may already have taken the
                    // last item; the event is reset by then, so wait again.
                    if (this.queue.Count == 0)
                        continue;
                    res = this.queue.Dequeue();

                    if(this.queue.Count == 0)
                         this.wait_dequeue.Reset();

                    // Removing any item makes room, so inserting is opened again.
                    this.wait_enqueue.Set();
                }

                return res; // Возвращаем элемент, находившийся в голове списка.
            }
			// Не дождались элемента - возбуждается исключение.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Извлечь головной элемент очереди при помощи Dequeue. При длительном
        /// ожидании будет вызван InvalidOperationException. По окончанию операции
        /// разблокировать остальные методы на вставку элементов.
        /// </summary>
        /// <returns> Первый элемент очереди. </returns>
        public T Dequeue()
        {
            // A zero timeout does not wait: an empty queue throws at once.
            return this.Dequeue(0);
        }

        /// <summary>
        /// Первый элемент очереди без удаления.
        /// </summary>
        /// <returns> Первый элемент очереди. </returns>
        public T Peek()
        {
            T res;

            // Блокируем очередь - не даем обращаться к её элементам.
            lock(this.queue)
            {
                // Queue.Peek throws InvalidOperationException on an empty queue.
                res = this.queue.Peek();
            }

            return res; // Возвращаем элемент, находившийся в голове списка.

        }

        /// <summary>
        /// Вернуть дескриптор ManualResetEvent, являющийся событием блокировки
        /// вставки.
        /// </summary>
        public WaitHandle EnqueueHandle
        {
            get { return this.wait_enqueue; }
        }

        /// <summary>
        /// Вставить элемент в конец очереди. По окончанию операции
        /// разблокировать остальные методы на выставление элементов.
        /// </summary>
        /// <param name="item"> Вставляемый в очередь элемент. </param>
        /// <returns> true - успешная вставка элемента, false - вставка не
        /// удалась (очередь была заполнена). </returns>
        public bool Enqueue(T item, int timeout)
        {
            // Если событие сработало - можно вставить элемент в очередь.
            while (this.wait_enqueue.WaitOne(timeout, false))
            {
                // Блокируем очередь - не даем обращаться к её элементам.
                lock(this.queue)
                {
                    // Another producer that passed the same wait may have taken the last
                    // slot; inserting is closed by then, so wait again.
                    if(this.fix_capacity && this.queue.Count >= this.queue_capacity)
                        continue;
                    this.queue.Enqueue(item);

                    // Если заполнена очередь - установить событие на блокирование
                    // вставки.
                    if(this.fix_capacity && this.queue.Count >= this.queue_capacity)
                         this.wait_enqueue.Reset();

                    // Разрешить выставление данных из очереди.
                    this.wait_dequeue.Set();
                }
                return true;
            }
            return false; // Не дождались - очередь заполнена.
        }

        /// <summary>
        /// Вставить элемент в конец очереди. По окончанию операции
        /// разблокировать остальные методы на выставление элементов.
        /// </summary>
        /// <param name="item"> Вставляемый в очередь элемент. </param>
        /// <returns> true - успешная вставка элемента, false - вставка не
        /// удалась (очередь была заполнена). </returns>
        public bool Enqueue(T item)
        {
            // A zero timeout returns false at once when a fixed queue is full.
            return this.Enqueue(item, 0);
        }
	}
}
