/*
 * Runs an action again and again until it completes without throwing, sleeping min(i², 100)
 * milliseconds between attempts. The first overload allows a fixed number of attempts. The second
 * asks a predicate about each exception and rethrows at once when the predicate refuses. When the
 * attempts run out, both throw the first exception caught, not the last.
 */
using System;
using System.Threading;

namespace Pritatia.Efi
{
    public class Retry
    {
        public static void RetryOnException( Action retryAction, int retries )
        {
            Exception lastException = null;

            // This loop makes at most retries attempts. With retries of 0 or less it never runs,
            // and the generic exception below is thrown.
            for( int i = 0; i < retries; i++ )
            {
                try
                {
                    retryAction();
                }
                catch( Exception e )
                {
                    if( i >= retries )
                    {
                        throw;
                    }

                    if( lastException == null )
                    {
                        lastException = e;
                    }

                    // The pause grows with the square of the attempt index and is capped at 100
                    // ms: 0, 1, 4, 9 ms and so on. The second attempt therefore follows the first
                    // without delay.
                    Thread.Sleep( Math.Min( i * i, 100 ) );
                    continue;
                }

                return;
            }

            if( lastException != null )
            {
                throw lastException;
            }
            else
            {
                throw new Exception( $"Failed to perform action ({retries})" );
            }
        }

        /// <summary>
        /// Executes a retryAction until it exeutes successfully.
        /// THe action will retry upto retries until the shouldRetry function returns false.
        /// </summary>
        /// <exception cref="Exception"></exception>
        public static void RetryOnException( Action retryAction, Func<Exception, bool> shouldRetry, int retries )
        {
            int i = 0;
            Exception lastException = null;
            // The do-while always runs once, and the loop continues while i <= retries, which
            // gives retries + 1 attempts. For retries = 2, attempts run at i = 1, 2 and 3.
            do
            {
                try
                {
                    // i is raised before the call, so the pause after the first failure is 1 ms.
                    ++i;
                    retryAction();
                }
                catch( Exception e )
                {
                    // Only exceptions the predicate accepts are retried, and the first one
                    // accepted is kept for the final throw.
                    if( shouldRetry( e ) )
                    {
                        if( lastException == null )
                        {
                            lastException = e;
                        }
                    }
                    else
                    {
                        throw;
                    }

                    Thread.Sleep( Math.Min( i * i, 100 ) );
                    continue;
                }

                return;
            } while( i <= retries );

            if( lastException != null )
            {
                throw lastException;
            }
            else
            {
                throw new PritatiaUnknownException( $"Retrying action {i}/{retries} times" ); // This shouldn't happen
            }
        }
    }
}
